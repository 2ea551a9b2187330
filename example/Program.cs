using System;
using System.Windows;
using System.Windows.Input;
using SearchCtrlLibraryBG;

namespace Example
{
    /// <summary>
    /// The host's part: a window with one search box over a small table, showing each choice in the
    /// title.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            string[,] table =
            {
                { "apple", "蘋果", "fruit" },
                { "apricot", "杏", "fruit" },
                { "avocado", "酪梨", "fruit" },
                { "bean", "豆", "vegetable" },
                { "banana", "香蕉", "fruit" },
            };
            SearchCtrl searchCtrl = new SearchCtrl("Type to search", true);
            searchCtrl.SetSearchArray(table, table.GetLength(0), table.GetLength(1));
            // The control is as tall as its text box, at the top of the window, so the list has
            // room to drop down below it.
            searchCtrl.SearchCtrlHeight = 30;
            searchCtrl.VerticalAlignment = VerticalAlignment.Top;
            Window window = new Window
            {
                Title = "SearchCtrl example",
                Width = 400,
                Height = 360,
                Content = searchCtrl,
            };
            // The title shows SelStr after each pick or Enter. The window's KeyUp is used because
            // Enter in the list closes it, and keyboard focus can then leave the control.
            window.KeyUp += (sender, e) => window.Title = searchCtrl.SelStr;
            searchCtrl.AddHandler(UIElement.MouseLeftButtonUpEvent,
                new MouseButtonEventHandler((sender, e) => window.Title = searchCtrl.SelStr), true);
            new Application().Run(window);
        }
    }
}
