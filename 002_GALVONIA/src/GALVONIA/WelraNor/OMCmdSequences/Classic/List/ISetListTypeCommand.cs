/*
 * Command that sets a list's type and flags along with its minimum, maximum and default parameter.
 */
using System.Collections.Generic;
using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List {
  internal interface ISetListTypeCommand : ICommand
  {
    ListFlags Flags { get; set; }

    OMList Type { get; set; }

    int MaxParam { get; set; }

    int MinParam { get; set; }

    int DefaultParam { get; set;}
  }
}
