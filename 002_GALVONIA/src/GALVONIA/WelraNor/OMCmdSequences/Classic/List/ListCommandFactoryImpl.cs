/*
 * Supplies the classic list-file open command, list entry and set-list-type command, passing the
 * arguments straight through. ListCommandBridge falls back to it for devices not given the
 * extended factory.
 */
namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
	class ListCommandFactoryImpl
		: IListCommandFactory
	{
		#region IListCommandFactory implementation

		public IListFileOpenCommand CreateListFileOpen(bool bDynamic, string fileName)
		{
			return new ListFileOpenCommandImpl(bDynamic, fileName);
		}

		public IListEntry CreateListEntry()
		{
			return new ListEntryImpl();
		}

		public ISetListTypeCommand CreateSetListType(OMList type, int minParam, int maxParam, int defaultParam)
		{
			return new SetListTypeCommandImpl(type, minParam, maxParam, defaultParam);
		}

		#endregion
	}
}
