namespace GALVONIA.WelraNor.Hermes.Forms
{
  using System;
  using System.Collections.Generic;
	
	class HermesFrontendIDProvider : IIDProvider
	{
    public const int INIT_ID = -1;
    public const int NO_ID = -2;
    public const int MAX_FRONTEND_ID = 0x8FFF;
    public const int MIN_FRONTEND_ID = 1;

    private string _curLang;
    /// <summary>
    /// Each language keeps its own address space, so the same address can be allocated once per
    /// language.
    /// </summary>
    private Dictionary<string, IDperLangData> _idsPerLanguage = new Dictionary<string, IDperLangData>(2);

    /// <summary>
    /// Inits a new instance of the HermesFrontendIDProvider class.
    /// </summary>
    public HermesFrontendIDProvider()
    {
      // Setting Language here creates the "(default)" entry, so the dictionary lookups below never
      // miss the current key.
      Language = "(default)";
    }

    #region IIDProvider Members

    /// <summary>
    /// Allocates the next free id
    /// </summary>
    /// <returns></returns>
    public int AllocateID()
    {
      SortedLinkedList<int> allocatedIDs = _idsPerLanguage[Language]._allocatedIDs;
      // The next address is one above the highest allocated. Gaps left by released addresses are
      // not reused. Example: {1, 2, 5} gives 6, and an empty list gives 1.
      int? lastID = allocatedIDs.Max;
      lastID = lastID == null ? 1 : lastID + 1;
      // The limit is MAX_FRONTEND_ID (0x8FFF). Once the highest address reaches it, every further
      // call throws, even if lower addresses are free.
      if (lastID > MAX_FRONTEND_ID) throw new OverflowException("To much frontend ID's");
      allocatedIDs.AddID(lastID.Value);
      return lastID.Value;
    }

    /// <summary>
    /// Mark an id as allocated. If the id was not allocated, the id will be allocated and will returned true,
    /// if the was already allocated, the id will return false;
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool AllocateID(int id)
    {
      // Explicit addresses must lie in MIN_FRONTEND_ID..MAX_FRONTEND_ID. The method returns false,
      // without change, when the address is already allocated.
      if (id > MAX_FRONTEND_ID || id < MIN_FRONTEND_ID)
        throw new ArgumentOutOfRangeException("id", "The widget id / adress must be between "
          + MIN_FRONTEND_ID.ToString() + " and " +
          MAX_FRONTEND_ID.ToString() + ".");

      // only if the id is not allocated, allocate it
      if (CheckIDAvailable(id)) return false;

      SortedLinkedList<int> allocatedIDs = _idsPerLanguage[Language]._allocatedIDs;
      allocatedIDs.AddID(id);

      return true;
    }

    /// <summary>
    /// Marks an allocated ID. (all marked ids will be released at the next RelaseIDs-call)
    /// </summary>
    /// <param name="id"></param>
    public void MarkID(int id)
    {
      // Marking does not free anything. The address stays allocated, and is not handed out again,
      // until ReleaseMarkedIDs.
      SortedLinkedList<int> markedIDs = _idsPerLanguage[Language]._markedIDs;
      markedIDs.AddID(id);
    }

    /// <summary>
    /// Releases all marked ids.
    /// </summary>
    public void ReleaseMarkedIDs()
    {
      // Only the current language's marks are released. Marks made under another language wait
      // until that language is current again.
      SortedLinkedList<int> markedIDs = _idsPerLanguage[Language]._markedIDs;
      SortedLinkedList<int> allocatedIDs = _idsPerLanguage[Language]._allocatedIDs;
      foreach (int id in markedIDs)
      {
        allocatedIDs.RemoveID(id);
      }
      markedIDs.Clear();
    }

    /// <summary>
    /// Checks if the specified id is marked as allocated.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool CheckIDAvailable(int id)
    {
      SortedLinkedList<int> allocatedIDs = _idsPerLanguage[Language]._allocatedIDs;
      // Returns true when the id is already allocated, not when it is free.
      return allocatedIDs.Contains(id);
    }

    /// <summary>
    /// Gets or sets the current language.
    /// </summary>
    public string Language
    {
      get { return _curLang; }
      set
      {
        // Switching language never discards data. An unknown name gets a fresh, empty address
        // space.
        _curLang = value;
        if(!_idsPerLanguage.ContainsKey(_curLang))
          _idsPerLanguage.Add(_curLang, new IDperLangData());
      }
    }

    #endregion IIDProvider Members

    /// <summary>
    /// This is only a helper class which bundles the different id domains for the different languages..
    /// </summary>
    private class IDperLangData
    {
      public SortedLinkedList<int> _allocatedIDs = new SortedLinkedList<int>();
      public SortedLinkedList<int> _markedIDs = new SortedLinkedList<int>();
    }
  }
}
