/*
 * Anything that can be started with a single parameterless Start call.
 */
namespace GALVONIA.WelraNor.Utils
{
    internal interface IStartable
    {
        void Start();
    }
}
