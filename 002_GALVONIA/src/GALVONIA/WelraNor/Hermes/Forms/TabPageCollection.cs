using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Resources;
using System.Collections;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal class TabPageCollection : IEnumerable<TabPage>
    {
        internal const int MaxNumberOfPages = 100;

        private TabWidget _parent = null;
        private List<TabPage> _pages = new List<TabPage>();
        private class PageComparer : IComparer<TabPage>
        {
            #region IComparer<TabPage> Members

            public int Compare(TabPage tp1, TabPage tp2)
            {
                return tp1.Index.CompareTo(tp2.Index);
            }

            #endregion
        }

        #region Constructors

        /// <summary>
        /// Constructor. This constructor is used by TabWidget
        /// </summary>
        /// <param name="parent"></param>
        internal TabPageCollection(TabWidget parent)
        {
            _parent = parent;
        }

        #endregion

        #region Indexer

        /// <summary>
        /// Gives access to a TabPage by Index
        /// </summary>
        /// <param name="index">index of TabPage</param>
        /// <returns>TabPage</returns>
        public TabPage this[int index]
        {
            get { return _pages[index]; }
        }

        #endregion

        #region Properties

        internal TabWidget Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Count of all available TabPages.
        /// </summary>
        public int Count
        {
            get { return _pages.Count; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This method adds a TabPage. This method is used by the Load
        /// method.
        /// </summary>
        internal TabPage Add(int tabIndex, string tabText, Image tabIcon, int tabWidth)
        {
            // Both Add overloads reject a new page once 100 pages exist; the page is not created
            // and no command is queued.
            if (_pages.Count >= MaxNumberOfPages)
                throw new ArgumentException("A TabWidget cannot have more than " + MaxNumberOfPages + " TabPages!");

            TabPage newTabpage = new TabPage(Parent, tabIndex, tabText, tabIcon, tabWidth);
            _pages.Add(newTabpage);
            // The loaded page keeps the given index, but the queued add command carries only the
            // text, so width and icon are not sent from here.
            Parent.AddCreateTabPageCommand(tabText);
            return newTabpage;
        }

        /// <summary>
        /// This method is for users. Using this method add command will
        /// be generated to build up the TabPage on the GALVONIA machine.
        /// No further comands will be needed.
        /// </summary>
        public TabPage Add(string tabText)
        {
            if (_pages.Count >= MaxNumberOfPages)
                throw new ArgumentException("A TabWidget cannot have more than " + MaxNumberOfPages + " TabPages!");

            // A new page takes the current count as its index, so it is always appended as the
            // last page.
            TabPage newTabpage = new TabPage(Parent, _pages.Count, tabText);
            _pages.Add(newTabpage);
            Parent.AddCreateTabPageCommand(newTabpage.Text);
            return newTabpage;
        }

        /// <summary>
        /// Adds a TabPage with sizes to TabWidget
        /// </summary>
        /// <param name="tabText">Text of the TabPage</param>
        /// <param name="tabWidth">Width, needed in horizontal mode</param>
        public TabPage Add(string tabText, int tabWidth)
        {
            TabPage newTabpage = Add(tabText);
            newTabpage.TabWidth = tabWidth;

            return newTabpage;
        }

        internal void Remove(TabPage page)
        {
            // Pending commands are cleaned up with the page's old index before it is removed; the
            // remaining pages are then renumbered 0 to Count-1 so index always matches position.
            Parent.RemoveAllTabPageCommands((byte)page.Index);
            _pages.Remove(page);
            for (int i = 0; i < Count; i++)
                _pages[i].Index = i;
        }

        /// <summary>
        /// TabPages are sorted in ascending order. (e.g. 0,1,2, ....)
        /// </summary>
        internal void Sort()
        {
            // Orders pages by their Index, then rebuilds all add-page commands so their order
            // matches the sorted pages.
            _pages.Sort(new PageComparer());
            _parent.ResortTabPages();
        }

        #endregion

        #region IEnumerable<TabPage> Members

        public IEnumerator<TabPage> GetEnumerator()
        {
            return _pages.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _pages.GetEnumerator();
        }

        #endregion

    }
}
