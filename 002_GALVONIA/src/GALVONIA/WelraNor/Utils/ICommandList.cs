/*
 * A command list that is also a non-generic IList and a command itself; its typed indexer hides
 * the object indexer, and IsModified tracks changes.
 */
using GALVONIA.WelraNor.Serialization;
using System.Collections;
using System.Collections.Generic;

namespace GALVONIA.WelraNor.Utils
{
  internal interface ICommandList : IList, ICommand
  {
    new ICommand this[int index] { get; set; }

    bool IsModified { get; set; }

    int Add(ICommand value);

    void Add(IEnumerable<ICommand> commands);

    void Add(ICommandList commands);

    void Remove(ICommand value);
  }
}
