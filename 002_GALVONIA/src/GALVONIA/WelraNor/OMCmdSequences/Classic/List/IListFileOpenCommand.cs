/*
 * A command naming a list file to open and whether it is dynamic.
 */
using System.Collections.Generic;
using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List {
  internal interface IListFileOpenCommand : ICommand
  {
    bool IsDynamic { get; set; }

    string FileName { get; set; }
  }
}
