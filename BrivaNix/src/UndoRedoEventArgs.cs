/*
 * Carries the command return code of an undo or redo to event handlers.
 */
using System;

namespace BrivaNix
{
    public class UndoRedoEventArgs : EventArgs
    {
        private BrivaNixCommandReturnCode code;

        public UndoRedoEventArgs(BrivaNixCommandReturnCode code)
        {
            this.code = code;
        }

        public BrivaNixCommandReturnCode Code => code;
    }
}
