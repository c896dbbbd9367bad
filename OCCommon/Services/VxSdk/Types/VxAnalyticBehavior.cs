namespace OCCommon.Services.VxSdk.Types
{
    /// <summary>
    /// Represents a simplified Vx Analytic Behavior.
    /// </summary>
    public class VxAnalyticBehavior
    {
        public string Id { get; }
        public string Name { get; }

        /// <summary>
        /// Id and name are stored as given, without null or empty checks.
        /// </summary>
        public VxAnalyticBehavior(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
