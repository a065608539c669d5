using System;
using System.Windows.Controls;

namespace ObviLix.Controls
{
    public class ScrollingTextBox : TextBox
    {
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Every change moves the caret to the end and scrolls there, so new log lines stay
            // visible. Any manual scroll position is lost on the next update.
            CaretIndex = Text.Length;
            ScrollToEnd();
        }
    }
}
