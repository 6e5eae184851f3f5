/*
 * A list that is itself a command list, with file name, header, encoding, a read-only dynamic flag
 * and a read-only list-type command. Each Add method returns the entry it created.
 */
using GALVONIA.WelraNor.Utils;
using System.Collections.Generic;
using System.Text;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
  internal interface IOMList : ICommandList
  {
    string FileName { get; set; }

    string HeaderText { get; set; }

    bool  IsDynamic { get; }

    ISetListTypeCommand ListType { get; }

    Encoding TextEncoding { get; set; }

    IListEntry AddListLinkEntry(string text, string listFileName);

    /// <summary>
    /// Links to a list object instead of to a file name.
    /// </summary>
    IListEntry AddListLinkEntry(string text, IOMList list);

    IListEntry AddMacroLinkEntry(string text, int macroNumber);

    IListEntry AddSpecialEntry(string text, OMListEntry entryType, ListEntryFlags flags, int minParam, int maxParam, int defaultParam);

    IListEntry AddTextEntry(string text);
  }
}
