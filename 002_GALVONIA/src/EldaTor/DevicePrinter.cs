/*
 * Printer kind of Device whose test-page call returns 0 and sends nothing.
 */
namespace EldaTor
{
    class DevicePrinter : Device
    {

        public int doPrintTestPage() 
        { 
            return 0;
        }
    }
}
