/*
 * Records one drag of a layout component as a start and end point, and replays it by shifting the
 * component's anchors by the difference between them, negated on undo.
 */
using NovaPDFComponent;
using System.Windows;

namespace LayoutEditor
{
    public class MoveAction : Action
    {
        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public override void PerformAction (ActionType actionType)
        {
            // Start (10,20) and end (30,25) shift the anchors by (+20,+5) on redo and by (-20,-5)
            // on undo.
            if (actionType == ActionType.Undo)
                Utils.UpdateAnchorsValues (LayoutComponent, -(EndPoint.X - StartPoint.X), -(EndPoint.Y - StartPoint.Y));
            else
                Utils.UpdateAnchorsValues (LayoutComponent, (EndPoint.X - StartPoint.X), (EndPoint.Y - StartPoint.Y));
        }

        public override bool IsEqualTo (object obj)
        {
            if (obj is MoveAction)
            {
                MoveAction action = obj as MoveAction;
                return (LayoutComponent == action.LayoutComponent && StartPoint == action.StartPoint && EndPoint == action.EndPoint);
            }
            return false;
        }
    }
}
