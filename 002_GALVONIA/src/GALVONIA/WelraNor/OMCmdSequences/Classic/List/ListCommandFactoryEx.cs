/*
 * Supplies the Ex variants of the list-file open command, list entry and set-list-type command.
 * ListCommandBridge uses it for MAX or DON devices at version 2.2 or later.
 */
namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
	class ListCommandFactoryEx
		: IListCommandFactory
	{
		#region IListCommandFactory implementation

		public IListFileOpenCommand CreateListFileOpen(bool bDynamic, string fileName)
		{
			return new ListFileOpenExCommandImpl(bDynamic, fileName);
		}

		public IListEntry CreateListEntry()
		{
			return new ListEntryExImpl();
		}

		public ISetListTypeCommand CreateSetListType(OMList type, int minParam, int maxParam, int defaultParam)
		{
			return new SetListTypeExCommandImpl(type, minParam, maxParam, defaultParam);
		}

		#endregion
	}
}
