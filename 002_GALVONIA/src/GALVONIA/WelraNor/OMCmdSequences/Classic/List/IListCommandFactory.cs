/*
 * Creates list building blocks: a file-open command, a blank entry, and a set-type command with
 * parameter bounds.
 */
using GALVONIA.WelraNor.Utils;
using System.Collections.Generic;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
  internal interface IListCommandFactory
  {
    IListFileOpenCommand CreateListFileOpen(bool bDynamic, string fileName);
    IListEntry CreateListEntry();

    ISetListTypeCommand CreateSetListType(OMList type, int minParam, int maxParam, int defaultParam);
  }
}
