// Stand-in for Telerik UI for WPF's SelectionRange<T>: the start and end of a selection.
namespace Telerik.Windows.Controls
{
    public struct SelectionRange<T>
    {
        public SelectionRange(T start, T end)
        {
            Start = start;
            End = end;
        }

        public T Start { get; }

        public T End { get; }
    }
}
