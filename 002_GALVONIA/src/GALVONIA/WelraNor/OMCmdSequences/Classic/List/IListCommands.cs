/*
 * Builds commands that show a list, chosen by file name or list object and optionally in a large
 * font, and creates new lists.
 */
using GALVONIA.WelraNor.Utils;
using System.Collections.Generic;
using System.Text;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
  internal interface IListCommands
  {
    ICommand ShowList(string fileName);
    ICommand ShowList(IOMList listToShow);

    ICommand ShowList(string fileName, bool largeFont);
    ICommand ShowList(IOMList listToShow, bool largeFont);

    /// <summary>
    /// This overload takes no dynamic flag, so the implementation decides it.
    /// </summary>
    IOMList CreateList(string fileName, string headerText, Encoding textEncoding);
    IOMList CreateList(bool dynamic, string fileName, string headerText, Encoding textEncoding);
  }
}
