/*
 * Base for menu handlers that holds a command interface and two image paths; its menu methods are
 * empty virtuals.
 */
using System.Windows.Forms;
using GALVONIA.WelraNor.OMCmdSequences;

namespace EldaTor
{
    class MenuBase
    {
        protected ICommands _cmds; 
        /// <summary>
        /// Start as empty strings until setImageA or setImageB assigns a path.
        /// </summary>
        protected string _imageA = "";
        protected string _imageB = "";
  

        public MenuBase(ICommands cmds)
        {
            _cmds = cmds;
        }

        protected virtual void handleTopLevelMenu()
        {

        }
         
        public virtual void handleMenu(int level)
        {

        }

        public void setImageA(string path)
        {
            _imageA = path;
        }


        public void setImageB(string path)
        {
            _imageB = path;
        }


    }
}
