/*
 * Describes a list command: file name, header text, text encoding, list type, flags and whether it
 * is dynamic, plus one current entry. Each Add method returns an int for the entry it adds.
 */
using GALVONIA.WelraNor.Utils;
using System;
using System.Collections.Generic;
using System.Text;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
  [CLSCompliant(false)]
  internal interface IList : ICommand
  {
    IListEntry Entry { get; set; }

    string FileName { get; set; }

    ListFlags Flags { get; set; }

    string HeaderText { get; set; }

    bool IsDynamic { get; set; }

    OMList ListType { get; set; }

    Encoding TextEncoding { get; set; }

    int AddEntry(IListEntry entry);

    int AddListLinkEntry(string text, string listFileName);

    int AddMacroLinkEntry(string text, int macroNumber);

    /// <summary>
    /// Special entries take an entry type, entry flags, and a minimum, maximum and default
    /// parameter.
    /// </summary>
    int AddSpecialEntry(string text, OMListEntry entryType, ListEntryFlags flags, int minParam, int maxParam, int defaultParam);

    int AddTextEntry(string text);
  }
}
