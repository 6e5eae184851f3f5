/*
 * One list entry command: its text, entry type and flags, the list it belongs to, and optional
 * links to another list by file name or to a macro by number.
 */
using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.Utils;
using System;
using System.Collections.Generic;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
  internal interface IListEntry : ICommand
  {
      IOMList List { get; set; }


    bool IsListLinked { get; set; }

    bool IsMacroLinked { get; set; }

    string LinkedListFileName { get; set; }

    int LinkedMacroNumber { get; set; }

    /// <summary>
    /// The same minimum, maximum and default that AddSpecialEntry takes.
    /// </summary>
    int MaxParam { get; set; }

    int MinParam { get; set; }

    int DefaultParam { get; set; }

    OMListEntry Type { get; set; }

    ListEntryFlags Flags { get; set; }

    string Text { get; set; }

  }
}
