// Stand-in for Phoenix's masked text box: a password box whose text a view model reads through IHaveMaskedText.
using System.Windows.Controls;

namespace Pelco.Phoenix.Common.Components
{
    public interface IHaveMaskedText
    {
        string MaskedText { get; }

        void Clear();
    }

    public class MaskedTextBox : Decorator, IHaveMaskedText
    {
        private readonly PasswordBox _box = new PasswordBox();

        public MaskedTextBox() => Child = _box;

        public string MaskedText => _box.Password;

        public void Clear() => _box.Clear();
    }
}
