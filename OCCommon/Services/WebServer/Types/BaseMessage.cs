/*
 * Base for web server request and response messages; IsPopulated reports whether the required
 * fields are present and is true unless overridden.
 */
namespace OCCommon.Services.WebServer.Types
{
    public class BaseMessage
    {
        #region Constructors
        
            protected BaseMessage()
            {
            }

        #endregion Constructors

        #region Virtual Functions
        
            public virtual bool IsPopulated()
            {
                return true;
            }
        
        #endregion Virtual Functions        
    }
}
