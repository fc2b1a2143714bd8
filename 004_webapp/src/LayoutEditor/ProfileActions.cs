/*
 * Holds the action list kept for one profile, identified by a Guid, together with an index into
 * that list.
 */
using System;
using System.Collections.Generic;

namespace LayoutEditor
{
    public class ProfileActions
    {
        public Guid Profile
        {
            get;
            set;
        }

        public List<Action> ActionsList
        {
            get;
            set;
        }

        public int ActionsIndex
        {
            get;
            set;
        }
    }
}
