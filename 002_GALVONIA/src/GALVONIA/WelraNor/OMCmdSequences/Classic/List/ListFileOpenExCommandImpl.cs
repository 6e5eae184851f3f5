using System.Collections.Generic;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
    internal class ListFileOpenExCommandImpl : ListFileOpenCommandImpl, IListFileOpenCommand
    {
        public ListFileOpenExCommandImpl(bool bDynamic, string fileName)
            : base(bDynamic, fileName)
        {

        }
        /// <summary>
        /// Hidden with new, not overridden, so callers holding a ListFileOpenCommandImpl reference
        /// get the base codes; the interface is implemented again so that its callers (the list
        /// and its command list) get these.
        /// </summary>
        public new byte[] RawData
        {
            get
            {
                byte[] data = base.RawData;
                // Only byte 1, the command code, differs from the standard open command; the rest
                // of base.RawData is sent unchanged.
                if (IsDynamic) data[1] = 0xBC; else data[1] = 0xBB;
                return data;
            }
            set
            {
                base.RawData = value;
            }
        }
    }
}
