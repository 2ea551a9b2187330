/*
 * Implements a WPF search box with a drop-down list of prefix matches. The host loads a
 * two-dimensional table with SetSearchArray. On each text change the control trims the input,
 * SetResult collects the rows whose column 0 starts with it, SetListResult pads and joins the
 * cells, and AddListItem fills the list box. A pick by Enter, mouse release or the search image
 * stores a value in SelStr; a main control then shows its grey prompt again, while other controls
 * show the pick in the box. SearchBoxFocusFlag carries state from the list handlers to
 * txb_Search_GotFocus, so focus coming back from the list does not wipe the typed text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SearchCtrlLibraryBG
{
    /// <summary>
    /// SearchCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class SearchCtrl : UserControl
    {
        /// <summary>
        /// Grey hint text shown in the box; SetPromptText sets it, and main controls put it back
        /// after each pick.
        /// </summary>
        public string PromptString = "";
        /// <summary>
        /// Last picked or submitted value: a trimmed SearchResult cell when a list row is picked,
        /// or the raw box text when Enter is pressed in the box or the search image is clicked.
        /// </summary>
        public string SelStr = "";
        string[,] SearchArray;//輸入可搜尋的陣列資料
        int ArrayRow;//輸入陣列之列數
        int ArrayColumn;//輸入陣列之行數
        /// <summary>
        /// Number of rows matched by the last SetResult call, zero for empty input or no match; it
        /// sizes SearchResult, ResultByteLen and ListResult.
        /// </summary>
        int Resultlen;//查詢結果字數
        string[,] SearchResult;//查詢結果的陣列
        /// <summary>
        /// Width of each SearchResult cell as computed by ByteLen, in the same shape as
        /// SearchResult.
        /// </summary>
        int[,] ResultByteLen;
        /// <summary>
        /// List box index i shows row i of SearchResult, which SelectedStr relies on to map a
        /// focused item back to its data.
        /// </summary>
        public string[] ListResult;//組裝查詢結果陣列
        private float searchCtrlHeight;
        /// <summary>
        /// When true, a pick resets the box to the prompt instead of showing the picked value,
        /// which is then only available through SelStr.
        /// </summary>
        public bool IsMainCtrl;
        /// <summary>
        /// Set to 1 by selection or mouse hover in the list and reset to 0 after a pick;
        /// txb_Search_GotFocus clears the box only when it is 0.
        /// </summary>
        int SearchBoxFocusFlag;
        /// <summary>
        /// True until the control first gets focus, so UserControl_GotFocus selects the box text
        /// only once.
        /// </summary>
        private bool FirstFocus;
        #region Properties
        public TextBox SearchBox
        {
            get { return this.txb_Search; }
        }

        public Image SearchImage
        {
            get { return this.img_Search; }
        }

        public ListBox PopupBox
        {
            get { return this.ltb_Item; }
        }

        /// <summary>
        /// Setting it resizes the back button, text box and image together, and uses the height as
        /// the image width to keep it square.
        /// </summary>
        public float SearchCtrlHeight
        {
            set
            {
                this.searchCtrlHeight = value;
                this.btn_Back.Height = this.searchCtrlHeight;
                this.txb_Search.Height = this.searchCtrlHeight;
                this.img_Search.Height = this.searchCtrlHeight;
                this.img_Search.Width = this.searchCtrlHeight;
            }
            get { return this.searchCtrlHeight; }
        }

        /// <summary>
        /// When set, column 0 is still the searched key but is left out of the list lines, and
        /// column 1 is returned as the pick.
        /// </summary>
        private bool HeaderSoundSequenceSearch;
        public bool IsHeaderSequenceSearch
        {
            set
            {
                HeaderSoundSequenceSearch = value;
            }
            get { return this.HeaderSoundSequenceSearch; }
        }
        #endregion
        public SearchCtrl()
        {
            InitializeComponent();
            FirstFocus = true;
        }

        /// <summary>
        /// The prompt is shown in grey right away; the main-control flag only affects later picks.
        /// </summary>
        public SearchCtrl(string promptText,bool mainCtrl)
        {
            InitializeComponent();
            FirstFocus = true;
            PromptString = promptText;
            SetPromptText(PromptString);
            IsMainCtrl = mainCtrl;
        }

        /// <summary>
        /// Caps the drop-down at the control's width at initialization; UserControl_SizeChanged
        /// updates the cap later.
        /// </summary>
        private void ltb_Item_Initialized(object sender, EventArgs e)
        {
            ltb_Item.MaxWidth = this.ActualWidth;
            ltb_Item.MaxHeight = 300;
        }

        /// <summary>
        /// Gives the text box the full height and the width left over after the square search
        /// image.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            txb_Search.Height = this.ActualHeight;
            txb_Search.Width = this.ActualWidth - img_Search.Width;
            ltb_Item.MaxWidth = this.ActualWidth;

        }

        private void txb_Search_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

        }

        /// <summary>
        /// Runs on every text change, including changes made by code such as SetPromptText or a
        /// pick, so those texts are searched too.
        /// </summary>
        private void txb_Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            string preStr;
            preStr = txb_Search.Text;
            // Clearing first means that input with no matches leaves the list empty, and it is
            // hidden below.
            if (ltb_Item != null)ltb_Item.Items.Clear();
            // Leading and trailing spaces are stripped before matching, so "  ab " searches for
            // "ab"; input made only of spaces becomes empty and matches nothing.
            while (preStr.StartsWith(" "))
            {
                if (preStr.Length > 0)
                    preStr = preStr.Remove(0, 1);
                else break;
            }
            while (preStr.EndsWith(" ") && preStr.Length > 0)
            {
                preStr = preStr.Remove(preStr.Length - 1);               
            }
            SetResult(preStr);
            // Resultlen holds the count from the SetResult call just above; with no match,
            // SearchResult keeps its earlier content and is not read.
            if (Resultlen > 0)
            {
                SetListResult();
                AddListItem();
            }
            if (!(ltb_Item.HasItems))
                ltb_Item.Visibility = System.Windows.Visibility.Hidden;
            else ltb_Item.Visibility = System.Windows.Visibility.Visible;
            
        }

        /// <summary>
        /// Copies the first m rows and n columns of the caller's table into a new array, so later
        /// changes to the caller's array do not affect searches. Column 0 is the searched key.
        /// Until this is called ArrayRow is 0, so no row can match.
        /// </summary>
        public void SetSearchArray(string[,] SearchStr, int m, int n)//設定查詢陣列
        {
            int i, j;
            ArrayRow = m;
            ArrayColumn = n;
            SearchArray = new string[m, n];
            for (i = 0; i < m; i++)
            {
                for (j = 0; j < n; j++)
                {
                    SearchArray[i, j] = SearchStr[i, j];
                }
            }

        }

        /// <summary>
        /// Marks rows whose column 0 starts with the text, either exactly or after ToLower on both
        /// sides, then copies the marked rows in their original order into a new SearchResult.
        /// Example: with keys "Apple", "apricot" and "Banana" and input "AP", rows 0 and 1 match
        /// through the lower-case test, and Resultlen is 2.
        /// </summary>
        private void SetResult(string strStart)//設定查詢結果
        {
            int i = 0, j = 0, k = 0;
            int[] RowMatched = new int[ArrayRow];
            

            for (i = 0; i < ArrayRow; i++)
            {
                RowMatched[i] = 0;
            }
            int countsum = 0;
            if (strStart != "")
            {
                for (i = 0; i < ArrayRow; i++)
                {
                    string strA = SearchArray[i, 0].ToLower();
                    string strB = strStart.ToLower();
                    if (SearchArray[i, 0].StartsWith(strStart) || strA.StartsWith(strB))
                    {                        
                        RowMatched[i] = 1;
                        countsum++;
                    }
                }
                Resultlen = countsum;
                if (Resultlen == 0)
                    return;
                SearchResult = new string[countsum, ArrayColumn];

                i = 0;
                j = 0;
                // j walks the source rows and skips unmarked ones; because exactly countsum rows
                // are marked, each pass of the outer loop copies the next match.
                while (i < countsum)
                {
                    while (RowMatched[j] != 1 && j < ArrayRow)
                    {
                        j++;
                    }
                    for (k = 0; k < ArrayColumn; k++)
                    {
                        SearchResult[i, k] = SearchArray[j, k];
                    }
                    i++;
                    j++;
                }

            }
            // Empty input gives no results and leaves SearchResult as it was.
            if (strStart == "")
            {
                Resultlen = 0;
            }
        }

        /// <summary>
        /// Counts each character above 127 as width 2 and every other character as width 1, so two
        /// ASCII letters followed by one CJK character give 4.
        /// </summary>
        private int ByteLen(string str)
        {
            int len = 0;
            int i;
            int strLen = str.Length;
            int iTemp = 0;
            for (i = 0; i < strLen; i++)
            {
                iTemp = str[i];
                if (iTemp < 0 || iTemp > 127)
                    len += 2;
                else len++;
            }
            return len;
        }

        /// <summary>
        /// Sizes the table from Resultlen and ArrayColumn, so it must run on the SearchResult that
        /// SetResult has just built.
        /// </summary>
        private void SetResultByteLen()
        {
            int i, j;
            ResultByteLen = new int[Resultlen,ArrayColumn];
            for (i = 0; i < Resultlen; i++)
            {
                for (j = 0; j < ArrayColumn; j++)
                {
                    ResultByteLen[i, j] = ByteLen(SearchResult[i, j]);
                }
            }
        }

        /// <summary>
        /// Pads each cell of SearchResult with trailing spaces up to the largest byte length in its
        /// column, so every column starts at the same place on each line of the drop-down. A second
        /// call changes nothing.
        /// </summary>
        private void HandleResult()
        {
            int i, j, maxLen;
            SetResultByteLen();
            for (j = 0; j < ArrayColumn; j++)
            {
                maxLen = 0;
                for (i = 0; i < Resultlen; i++)
                {
                    if (ResultByteLen[i, j] > maxLen)
                        maxLen = ResultByteLen[i, j];
                }
                // Example: a column holding "ab" and "abcd" has a maximum of 4, so "ab" gets two
                // trailing spaces and "abcd" gets none.
                for (i = 0; i < Resultlen; i++)
                {
                    SearchResult[i, j] = SearchResult[i, j] + new string(' ', maxLen - ResultByteLen[i, j]);
                }
            }
        }

        /// <summary>
        /// Pads SearchResult in place, then joins each row's cells with four spaces into
        /// ListResult. In header-sequence mode it starts at column 1, so the key column is not
        /// shown.
        /// </summary>
        private void SetListResult()//組裝列表(加上空格)
        {
            HandleResult();
            int i, j, k = 0;
            ListResult = new string[Resultlen];
            for (i = 0; i < Resultlen; i++)
            {
                ListResult[i] = "";
            }
            if (IsHeaderSequenceSearch)
            {
                k = 1;
            }
            else
            {
                k = 0;
            }
            for (i = 0; i < Resultlen; i++)
            {
                for (j = k; j < ArrayColumn; j++)
                {
                    ListResult[i] = ListResult[i] + SearchResult[i, j] + "    ";
                }
                // Drops the separator added after the last cell; cells "ab  " and "x" give the
                // line "ab      x".
                ListResult[i] = ListResult[i].Remove(ListResult[i].Length - 4);
            }
        }

        /// <summary>
        /// Adds the lines in SearchResult order, so item index and result row stay aligned.
        /// </summary>
        private void AddListItem()
        {
            for (int i = 0; i < Resultlen; i++)
            {
                ltb_Item.Items.Add(ListResult[i]);
            }
        }

        /// <summary>
        /// Marks list interaction so that the box keeps its text when focus goes back to it, and
        /// attaches the click handler to the container of the newly selected item.
        /// </summary>
        private void ltb_Item_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SearchBoxFocusFlag = 1;
            if (ltb_Item.HasItems)
            {
                ListBoxItem lbi = (ListBoxItem)(this.ltb_Item.ItemContainerGenerator.ContainerFromItem(ltb_Item.SelectedItem));
                // Removed first, so an item selected more than once still runs the pick only once.
                lbi.MouseLeftButtonUp -= new MouseButtonEventHandler(lbi_MouseLeftButtonUp);
                lbi.MouseLeftButtonUp += new MouseButtonEventHandler(lbi_MouseLeftButtonUp);
            }
            
        }

        /// <summary>
        /// The chosen row is the list item that holds keyboard focus. It falls back to row 0 when
        /// no item is focused. It returns the row's column 1 in header-sequence mode, where column 0
        /// is left out of the display, and its column 0 otherwise.
        /// </summary>
        public string SelectedStr()//取得被選取的值
        {
            string result = "";
            int lbtCount = ltb_Item.Items.Count;
            int focusedIndex = 0;
            if (ltb_Item.HasItems)
            {
                // Containers are looked up by index, because focus belongs to the generated
                // ListBoxItem and not to the string item.
                for (int i = 0; i < lbtCount; i++)
                {
                    ListBoxItem lbi = (ListBoxItem)(this.ltb_Item.ItemContainerGenerator.ContainerFromIndex(i));
                    if (lbi.IsFocused)
                    {
                        focusedIndex = i;
                    }
                }
            }
            if (IsHeaderSequenceSearch)
            {
                result = SearchResult[focusedIndex, 1].TrimEnd();
            }
            else
            {
                result = SearchResult[focusedIndex, 0].TrimEnd();
            }
            return result;
        }


        /// <summary>
        /// Runs when the mouse button is released over a selected list item. Any exception during
        /// the pick is swallowed, and the flag is reset either way.
        /// </summary>
        private void lbi_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SelStr = SelectedStr();
                if (IsMainCtrl)
                {
                    SetPromptText(PromptString);
                }
                else
                {
                    txb_Search.Text = SelStr;
                    txb_Search.Foreground = Brushes.Black;
                }

                // Must come after the text is set, because that text change refills the list
                // through txb_Search_TextChanged.
                ltb_Item.Items.Clear();
                ltb_Item.Visibility = System.Windows.Visibility.Hidden;
            }
            catch
            {
            }
            SearchBoxFocusFlag = 0;
        }

        /// <summary>
        /// Shows the small image while the button is down; MouseLeftButtonUp and MouseLeave restore
        /// the large one. The typed text becomes SelStr as it is, without being checked against the
        /// table.
        /// </summary>
        private void img_Search_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = new Uri("Resource\\Small.JPG", UriKind.Relative);
            bi3.EndInit();
            img_Search.Stretch = Stretch.Fill;
            img_Search.Source = bi3; 
            img_Search.Focus();
            SelStr = txb_Search.Text;
            if (IsMainCtrl)
            {
                SetPromptText(PromptString);
            }

            ltb_Item.Items.Clear();
            ltb_Item.Visibility = System.Windows.Visibility.Hidden;
            SearchBoxFocusFlag = 0;
        }

       

        /// <summary>
        /// Restores the large image when the pointer leaves, after either a hover or a press.
        /// </summary>
        private void img_Search_MouseLeave(object sender, MouseEventArgs e)
        {
            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = new Uri("Resource\\Large.JPG", UriKind.Relative);
            bi3.EndInit();
            img_Search.Stretch = Stretch.Fill;
            img_Search.Source = bi3;
        }

        private void img_Search_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = new Uri("Resource\\Large.JPG", UriKind.Relative);
            bi3.EndInit();
            img_Search.Stretch = Stretch.Fill;
            img_Search.Source = bi3;
        }

        /// <summary>
        /// Loads the large image, the normal state, as soon as the element is created.
        /// </summary>
        private void img_Search_Initialized(object sender, EventArgs e)
        {
            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = new Uri("Resource\\Large.JPG", UriKind.Relative);
            bi3.EndInit();
            img_Search.Stretch = Stretch.Fill;
            img_Search.Source = bi3;
        }

        /// <summary>
        /// Hovering shows the small image, the same one used while the button is pressed.
        /// </summary>
        private void img_Search_MouseEnter(object sender, MouseEventArgs e)
        {
            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            bi3.UriSource = new Uri("Resource\\Small.JPG", UriKind.Relative);
            bi3.EndInit();
            img_Search.Stretch = Stretch.Fill;
            img_Search.Source = bi3;
        }

        /// <summary>
        /// Moves keyboard focus into the drop-down; the Down key handler calls it before focusing
        /// the first item.
        /// </summary>
        public void SetListFocus()
        {
            ltb_Item.Focus();
        }

        /// <summary>
        /// The Down arrow moves from the box into the list. It rebuilds ListResult from the current
        /// SearchResult and refills the list only if the list is empty, for example after a pick or
        /// Enter cleared it, and then focuses row 0.
        /// </summary>
        private void txb_Search_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (Resultlen > 0)
                {
                    SetListResult();
                    if (!(ltb_Item.HasItems))
                        AddListItem();
                }
                if (!(ltb_Item.HasItems))
                    ltb_Item.Visibility = System.Windows.Visibility.Hidden;
                else ltb_Item.Visibility = System.Windows.Visibility.Visible;
                // The container can be null when no item has been generated yet, so focus moves
                // only when one exists.
                ListBoxItem lbi = (ListBoxItem)(this.ltb_Item.ItemContainerGenerator.ContainerFromIndex(0));
                if (lbi != null)
                {
                    SetListFocus();
                    lbi.Focus();
                }
            }
        }

        /// <summary>
        /// Enter in the list picks the selected row the same way ltb_Item_PreviewKeyDown does; the
        /// list is cleared even when nothing is selected.
        /// </summary>
        private void ltb_Item_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (ltb_Item.HasItems)
                {
                    if (ltb_Item.SelectedItem != null)
                    {
                        SelStr = SelectedStr();
                        if (IsMainCtrl)
                        {
                            SetPromptText(PromptString);
                        }
                        else
                        {
                            txb_Search.Text = SelStr;
                            txb_Search.Foreground = Brushes.Black;
                        }
                    }
                ltb_Item.Items.Clear();
                ltb_Item.Visibility = System.Windows.Visibility.Hidden;
                SearchBoxFocusFlag = 0;
                }
            }
        }

        /// <summary>
        /// Hovering over an item gives it focus, so SelectedStr, which reads the focused container,
        /// returns the hovered row on a click; the flag keeps the box text when focus returns.
        /// </summary>
        private void ltb_Item_MouseMove(object sender, MouseEventArgs e)
        {
            int lbtCount = ltb_Item.Items.Count;
            if (ltb_Item.HasItems)
            {
                for (int i = 0; i < lbtCount; i++)
                {
                    ListBoxItem lbi = (ListBoxItem)(this.ltb_Item.ItemContainerGenerator.ContainerFromIndex(i));
                    if (lbi.IsMouseOver)
                    {
                        lbi.Focus();
                        SearchBoxFocusFlag = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Runs both when focus enters and when it leaves; whenever the UserControl element is not
        /// itself focused, the drop-down is emptied and hidden.
        /// </summary>
        private void UserControl_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(this.IsFocused))
            {
                ltb_Item.Items.Clear();
                ltb_Item.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Selecting all lets the next keystroke replace the prompt or the previous text.
        /// </summary>
        public void SetFocus()
        {
            txb_Search.Focus();
            txb_Search.SelectAll();

        }

        /// <summary>
        /// Setting Text raises txb_Search_TextChanged, so the prompt text is also run as a search.
        /// </summary>
        public void SetPromptText(string str)
        {
            PromptString = str;
            this.txb_Search.Text = str;
            this.txb_Search.Foreground = Brushes.Gray;
            
        }

        /// <summary>
        /// Only the first focus on the control moves into the box and selects its text; later focus
        /// events only switch the text to black.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (FirstFocus)SetFocus();
            this.txb_Search.Foreground = Brushes.Black;
            FirstFocus = false;
        }

        /// <summary>
        /// Focus coming back from the list (flag 1) keeps the typed text; any other focus empties
        /// the box and the list, which also removes the prompt text.
        /// </summary>
        private void txb_Search_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txb_Search.Foreground = Brushes.Black;
            if (SearchBoxFocusFlag == 0)
            {
                txb_Search.Clear();
                ltb_Item.Items.Clear();
                ltb_Item.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void txb_Search_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void ltb_Item_PreviewKeyDown(object sender, KeyEventArgs e)
        {
           
            if (e.Key == Key.Enter)
            {
                if (ltb_Item.HasItems)
                {
                    if (ltb_Item.SelectedItem != null)
                    {
                        SelStr = SelectedStr();
                        if (IsMainCtrl)
                        {
                            SetPromptText(PromptString);
                        }
                        else
                        {
                            txb_Search.Text = SelStr;
                            txb_Search.Foreground = Brushes.Black;
                        }
                    }
                    ltb_Item.Items.Clear();
                    ltb_Item.Visibility = System.Windows.Visibility.Hidden;
                    SearchBoxFocusFlag = 0;
                }
            }
            else
            {
                // Any key other than the arrow keys (virtual keys 37 to 40) and Enter (13) sends
                // focus back to the box with the caret at the end, so typing can continue there.
                int keyCode = System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key);
                if (!(keyCode >= 37 && keyCode <= 40) && keyCode != 13)
                {
                    txb_Search.SelectionStart = txb_Search.Text.Length;
                    txb_Search.Focus();
                }
            }

        }

        /// <summary>
        /// Enter in the box submits the typed text as SelStr without using the list; a main control
        /// then shows its prompt again.
        /// </summary>
        private void txb_Search_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                SelStr = txb_Search.Text;
                if (IsMainCtrl)
                {
                    SetPromptText(PromptString);
                }
                if (ltb_Item.HasItems)
                {
                    ltb_Item.Items.Clear();
                    ltb_Item.Visibility = System.Windows.Visibility.Hidden;
                }
                SearchBoxFocusFlag = 0;

            }
        }
 
    }
}
