/*
 * Moves, resizes and rotates a layout component on a page by rewriting its anchor values, size
 * fractions, stretch factors and rotation angle through the component's View properties. Mouse
 * deltas come in as page pixels and Convertors.GetConvertedAnchorValue turns them into anchor
 * units; Convertors.GetAnchorValue turns anchors back into fractions of the form. Translate passes
 * its delta to UpdateAnchorsValues. Scale resizes either through stretch factors or through width,
 * height and anchor edits, and reads the static Workspace._boundingRectangle. Rotate measures the
 * drag angle around the centre that GetObjectPosition returns.
 */
using NovaPDFComponent.LayoutComponentNamespace;
using System;
using System.Linq;
using System.Windows;

namespace LayoutEditor
{
    /// <summary>
    /// Holds only static methods and keeps no state of its own; every result is written back into
    /// the LayoutComponent passed in, or returned as a number or Point.
    /// </summary>
    class Utils
    {
        /// <summary>
        /// Shifts every enabled anchor by a pixel delta. Each delta is converted with the anchor's
        /// own percent flag, the component's unit and the form width (x) or form height (y). Left
        /// and horizontal anchors gain the x delta and the right anchor loses it, so a positive
        /// xValue moves the component right whichever side it is pinned to. The y signs are mixed:
        /// a positive yValue raises the top anchor and lowers the bottom and vertical anchors.
        /// Anchors whose check flag is off are left as they are.
        /// </summary>
        public static void UpdateAnchorsValues(LayoutComponent _layoutComponent, double xValue, double yValue)
        {
            if (_layoutComponent.LeftAnchorCheckView)
            {
                _layoutComponent.LeftAnchorValueView += Convertors.GetConvertedAnchorValue(xValue, _layoutComponent.LeftAnchorPercentView, (MeasurementUnit)_layoutComponent.UnitView.Index, _layoutComponent.FormWidthView);
            }
            if (_layoutComponent.RightAnchorCheckView)
            {
                _layoutComponent.RightAnchorValueView -= Convertors.GetConvertedAnchorValue(xValue, _layoutComponent.RightAnchorPercentView, (MeasurementUnit)_layoutComponent.UnitView.Index, _layoutComponent.FormWidthView);
            }
            if (_layoutComponent.TopAnchorCheckView)
            {
                _layoutComponent.TopAnchorValueView += Convertors.GetConvertedAnchorValue(yValue, _layoutComponent.TopAnchorPercentView, (MeasurementUnit)_layoutComponent.UnitView.Index, _layoutComponent.FormHeightView);
            }
            if (_layoutComponent.BottomAnchorCheckView)
            {
                _layoutComponent.BottomAnchorValueView -= Convertors.GetConvertedAnchorValue(yValue, _layoutComponent.BottomAnchorPercentView, (MeasurementUnit)_layoutComponent.UnitView.Index, _layoutComponent.FormHeightView);
            }
            // The vertical anchor takes the opposite sign from the top anchor. GetObjectPosition
            // reads it as an offset from the page middle measured upward (0.5 + value), while the
            // top anchor is a distance measured down from the top edge.
            if (_layoutComponent.VerticalAnchorCheckView)
            {
                _layoutComponent.VerticalAnchorValueView -= Convertors.GetConvertedAnchorValue(yValue, _layoutComponent.VerticalAnchorPercentView, (MeasurementUnit)_layoutComponent.UnitView.Index, _layoutComponent.FormHeightView);
            }
            if (_layoutComponent.HorizontalAnchorCheckView)
            {
                _layoutComponent.HorizontalAnchorValueView += Convertors.GetConvertedAnchorValue(xValue, _layoutComponent.HorizontalAnchorPercentView, (MeasurementUnit)_layoutComponent.UnitView.Index, _layoutComponent.FormWidthView);
            }
        }

        /// <summary>
        /// Resizes the component while a handle is dragged. senderName is the handle code ("cr",
        /// "cl", "tc", "bc", "tr", "tl", "br", "bl"); deltaX and deltaY are the drag in page
        /// pixels. With stretching allowed, only the anchors and the X/Y stretch factors change,
        /// and every anchor edit is rolled back if the new size would be non-positive. Otherwise
        /// the drag is rotated into the component's own axes and changes WidthView and HeightView,
        /// which are fractions of the page size. After that the centre and edge anchors are moved
        /// so the opposite side stays put, and the bounding rectangle is recomputed.
        /// </summary>
        public static void Scale(LayoutComponent layoutComponent, String senderName, double deltaX, double deltaY, double pageWidth, double pageHeight, Workspace workspace)
        {
            if (layoutComponent.AllowStretchingView)
            {
                // The first letter of each code is the row (t/c/b) and the second the column
                // (l/c/r). Any other string leaves every flag false, so no anchor moves and no
                // size changes in this branch.
                bool IsSenderName_cr = senderName == "cr";
                bool IsSenderName_cl = senderName == "cl";
                bool IsSenderName_tc = senderName == "tc";
                bool IsSenderName_bc = senderName == "bc";
                bool IsSenderName_tr = senderName == "tr";
                bool IsSenderName_tl = senderName == "tl";
                bool IsSenderName_br = senderName == "br";
                bool IsSenderName_bl = senderName == "bl";

                double senderNameDeltaX = deltaX;
                double senderNameDeltaY = deltaY;
                double deltaVerticalAnchorValue = 0;
                double deltaHorizontalAnchorValue = 0;

                // The centre anchor follows the middle of the box, which moves by half the drag;
                // e.g. deltaX = 40 moves it by 20 px. Top and bottom centre handles cannot change
                // the width, so they leave it alone.
                if (layoutComponent.HorizontalAnchorCheckView && !IsSenderName_tc && !IsSenderName_bc)
                {
                    deltaHorizontalAnchorValue = Convertors.GetConvertedAnchorValue(senderNameDeltaX / 2, layoutComponent.HorizontalAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormWidthView);
                    layoutComponent.HorizontalAnchorValueView += deltaHorizontalAnchorValue;
                }
                // The same half-delta rule on the vertical axis. The side handles "cl" and "cr"
                // change only the width and are skipped. The delta is kept so the rollback below
                // can undo it.
                if (layoutComponent.VerticalAnchorCheckView && !IsSenderName_cl && !IsSenderName_cr)
                {
                    deltaVerticalAnchorValue = Convertors.GetConvertedAnchorValue(senderNameDeltaY / 2, layoutComponent.VerticalAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormHeightView);
                    layoutComponent.VerticalAnchorValueView += deltaVerticalAnchorValue;
                }

                // Each edge delta is computed whenever the handle touches that edge, but it is
                // added to the anchor only when that anchor is enabled. The rollback below repeats
                // the same check, so it never subtracts a delta that was never added.
                double DeltaRightAnchorValue = 0;
                double DeltaLeftAnchorValue = 0;
                double DeltaTopAnchorValue = 0;
                double DeltaBottomAnchorValue = 0;

                // Dragging a right-side handle by +deltaX widens the box toward the right edge, so
                // the right margin shrinks by the converted amount; hence the negated value.
                if (IsSenderName_cr | IsSenderName_tr | IsSenderName_br)
                {
                    DeltaRightAnchorValue = -Convertors.GetConvertedAnchorValue(senderNameDeltaX, layoutComponent.RightAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormWidthView);
                    if (layoutComponent.RightAnchorCheckView)
                    {
                        layoutComponent.RightAnchorValueView += DeltaRightAnchorValue;
                    }
                }
                if (IsSenderName_cl | IsSenderName_tl | IsSenderName_bl)
                {
                    DeltaLeftAnchorValue = Convertors.GetConvertedAnchorValue(senderNameDeltaX, layoutComponent.LeftAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormWidthView);
                    if (layoutComponent.LeftAnchorCheckView)
                    {
                        layoutComponent.LeftAnchorValueView += DeltaLeftAnchorValue;
                    }
                }
                // For top handles a positive deltaY makes the top margin smaller. Together with
                // the "+ senderNameDeltaY" used for the height below, this treats positive deltaY
                // on a top handle as growth upward.
                if (IsSenderName_tc | IsSenderName_tl | IsSenderName_tr)
                {
                    DeltaTopAnchorValue = -Convertors.GetConvertedAnchorValue(senderNameDeltaY, layoutComponent.TopAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormHeightView);
                    if (layoutComponent.TopAnchorCheckView)
                    {
                        layoutComponent.TopAnchorValueView += DeltaTopAnchorValue;
                    }
                }
                if (IsSenderName_bc | IsSenderName_bl | IsSenderName_br)
                {
                    DeltaBottomAnchorValue = Convertors.GetConvertedAnchorValue(senderNameDeltaY, layoutComponent.BottomAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormHeightView);
                    if (layoutComponent.BottomAnchorCheckView)
                    {
                        layoutComponent.BottomAnchorValueView += DeltaBottomAnchorValue;
                    }
                }

                // Each factor is the share of the page left outside the component on that axis
                // after the drag. A factor of 1 or more means the component would have no room. If
                // no anchor is enabled on an axis, or the handle does not act on that axis, the
                // factor stays 0.
                double horizontalWidthFactor = 0;
                double verticalHeightFactor = 0;
                // With both side anchors enabled, the outside share is simply the sum of the two
                // margins as form fractions, read after the edge deltas above were applied.
                if (layoutComponent.LeftAnchorCheckView && layoutComponent.RightAnchorCheckView)
                {
                    horizontalWidthFactor = Convertors.GetAnchorValue(layoutComponent.LeftAnchorPercentView, layoutComponent.LeftAnchorValueView, layoutComponent.FormWidthView, (MeasurementUnit)layoutComponent.UnitView.Index)
                        + Convertors.GetAnchorValue(layoutComponent.RightAnchorPercentView, layoutComponent.RightAnchorValueView, layoutComponent.FormWidthView, (MeasurementUnit)layoutComponent.UnitView.Index);
                }
                else if (layoutComponent.LeftAnchorCheckView || layoutComponent.RightAnchorCheckView)
                {
                    // With one side anchor, the share comes from the current workspace bounding
                    // box. A left handle dragged +deltaX shrinks it: width 200 px, deltaX 20, page
                    // 800 gives 1 - 180/800 = 0.775. Top or bottom centre handles match neither
                    // test, so the factor stays 0.
                    if (IsSenderName_cl | IsSenderName_tl | IsSenderName_bl)
                    {
                        horizontalWidthFactor = 1 - ((Workspace._boundingRectangle.Width - senderNameDeltaX) / pageWidth);
                    }
                    else if (IsSenderName_cr | IsSenderName_tr | IsSenderName_br)
                    {
                        horizontalWidthFactor = 1 - ((Workspace._boundingRectangle.Width + senderNameDeltaX) / pageWidth);
                    }
                }
                else if (layoutComponent.HorizontalAnchorCheckView)
                {
                    // A component pinned only by its horizontal centre anchor uses the same
                    // bounding-box rule as the one-sided case.
                    if (IsSenderName_cl | IsSenderName_tl | IsSenderName_bl)
                    {
                        horizontalWidthFactor = 1 - ((Workspace._boundingRectangle.Width - senderNameDeltaX) / pageWidth);
                    }
                    else if (IsSenderName_cr | IsSenderName_tr | IsSenderName_br)
                    {
                        horizontalWidthFactor = 1 - ((Workspace._boundingRectangle.Width + senderNameDeltaX) / pageWidth);
                    }
                }

                // Vertical counterpart of the horizontal factor. Top and bottom margins are summed
                // when both are enabled; otherwise any enabled top, bottom or vertical anchor
                // switches to the bounding-box rule.
                if (layoutComponent.TopAnchorCheckView && layoutComponent.BottomAnchorCheckView)
                {
                    verticalHeightFactor = Convertors.GetAnchorValue(layoutComponent.TopAnchorPercentView, layoutComponent.TopAnchorValueView, layoutComponent.FormHeightView, (MeasurementUnit)layoutComponent.UnitView.Index)
                        + Convertors.GetAnchorValue(layoutComponent.BottomAnchorPercentView, layoutComponent.BottomAnchorValueView, layoutComponent.FormHeightView, (MeasurementUnit)layoutComponent.UnitView.Index);
                }
                else if (layoutComponent.TopAnchorCheckView || layoutComponent.BottomAnchorCheckView || layoutComponent.VerticalAnchorCheckView)
                {
                    // Top handles add deltaY to the height and bottom handles subtract it,
                    // matching the sign used for the top and bottom edge deltas above. Example:
                    // height 100 px, deltaY 10, page 1000 gives 1 - 110/1000 = 0.89 for a top
                    // handle.
                    if (IsSenderName_tc | IsSenderName_tl | IsSenderName_tr)
                    {
                        verticalHeightFactor = 1 - ((Workspace._boundingRectangle.Height + senderNameDeltaY) / pageHeight);
                    }
                    else if (IsSenderName_bc | IsSenderName_bl | IsSenderName_br)
                    {
                        verticalHeightFactor = 1 - ((Workspace._boundingRectangle.Height - senderNameDeltaY) / pageHeight);
                    }
                }

                // Both axes must keep some room for the drag to be accepted. If either factor
                // reaches 1, the else branch undoes every anchor change made earlier in this call,
                // so a rejected drag leaves the anchors as they were.
                if (horizontalWidthFactor < 1 && verticalHeightFactor < 1)
                {
                    // Top and bottom centre handles keep the current horizontal stretch; the empty
                    // block leaves XStretchingView untouched.
                    if (IsSenderName_tc | IsSenderName_bc)
                    {
                    }
                    else
                    {
                        // Stretch is the new width share divided by the width share at the start
                        // of the drag. Example: factor 0.6 on an 800 px page with an initial
                        // bounding width of 160 px gives 0.4 / 0.2 = 2, so the component is drawn
                        // twice as wide.
                        layoutComponent.XStretchingView = (1 - horizontalWidthFactor) / (layoutComponent.TempInitialBoundingRectangleWidth / pageWidth);
                    }

                    if (IsSenderName_cr | IsSenderName_cl)
                    {
                    }
                    else
                    {
                        // Same ratio for height, skipped for the side handles "cr" and "cl". It
                        // depends on TempInitialBoundingRectangleHeight, which must already hold
                        // the height from the start of the drag.
                        layoutComponent.YStretchingView = (1 - verticalHeightFactor) / (layoutComponent.TempInitialBoundingRectangleHeight / pageHeight);
                    }
                }
                else
                {
                    // Rollback: subtracts exactly the deltas stored earlier in this call. Each
                    // subtraction is guarded by the same check flag as the addition, and a zero
                    // delta means nothing was added.
                    if (layoutComponent.HorizontalAnchorCheckView)
                    {
                        if (deltaHorizontalAnchorValue != 0)
                        {
                            layoutComponent.HorizontalAnchorValueView -= deltaHorizontalAnchorValue;
                        }
                    }

                    if (layoutComponent.VerticalAnchorCheckView)
                    {
                        if (deltaVerticalAnchorValue != 0)
                        {
                            layoutComponent.VerticalAnchorValueView -= deltaVerticalAnchorValue;
                        }
                    }

                    if (layoutComponent.LeftAnchorCheckView)
                    {
                        if (DeltaLeftAnchorValue != 0)
                        {
                            layoutComponent.LeftAnchorValueView -= DeltaLeftAnchorValue;
                        }
                    }
                    if (layoutComponent.RightAnchorCheckView)
                    {
                        if (DeltaRightAnchorValue != 0)
                        {
                            layoutComponent.RightAnchorValueView -= DeltaRightAnchorValue;
                        }
                    }
                    if (layoutComponent.TopAnchorCheckView)
                    {
                        if (DeltaTopAnchorValue != 0)
                        {
                            layoutComponent.TopAnchorValueView -= DeltaTopAnchorValue;
                        }
                    }
                    if (layoutComponent.BottomAnchorCheckView)
                    {
                        if (DeltaBottomAnchorValue != 0)
                        {
                            layoutComponent.BottomAnchorValueView -= DeltaBottomAnchorValue;
                        }
                    }
                }
            }
            else
            {
                // Non-stretching resize. The locked aspect ratio comes from the original size, not
                // the current one, so repeated drags do not let rounding drift change the
                // proportions.
                double aspectRatio = layoutComponent.OriginalWidthView / layoutComponent.OriginalHeightView;
                Boolean done = false;
                // Rotates the drag vector by minus the component's rotation to express it in the
                // component's own axes. Example: rotation 90°, drag (0, 10): alpha is π/2, beta is
                // 0, so dx = 10 and dy = 0, and the drag widens the component.
                double length = Math.Sqrt(Math.Pow(deltaX, 2) + Math.Pow(deltaY, 2));
                double alpha = Math.Atan2(deltaY, deltaX);
                double angle = Math.PI * layoutComponent.RotationView / 180;
                double beta = alpha - angle;
                // Brings beta up by one turn when negative. cos and sin give the same dx and dy
                // either way, so this step does not change the result.
                if (beta < 0)
                {
                    beta += 2 * Math.PI;
                }

                double dx = 0;
                double dy = 0;
                dx = Math.Cos(beta) * length;
                dy = Math.Sin(beta) * length;
                // A side handle changes only one dimension, so keeping the ratio is impossible.
                // The lock is switched off on the component itself, and it stays off after this
                // call.
                if (layoutComponent.AspectRatioView)
                {
                    if (senderName == "cr" || senderName == "cl" || senderName == "tc" || senderName == "bc")
                    {
                        layoutComponent.AspectRatioView = false;
                    }
                }
                bool IsSenderName_cr = senderName == "cr";
                bool IsSenderName_cl = senderName == "cl";
                bool IsSenderName_tc = senderName == "tc";
                bool IsSenderName_bc = senderName == "bc";
                bool IsSenderName_tr = senderName == "tr";
                bool IsSenderName_tl = senderName == "tl";
                bool IsSenderName_br = senderName == "br";
                bool IsSenderName_bl = senderName == "bl";

                // Quadrant of the rotation in degrees. The fourth quadrant also takes exactly 360,
                // so a rotation of 360 falls in region 4 and not region 1. The tables below pick
                // coefficients by these regions.
                bool IsRotationView_region1 = (layoutComponent.RotationView >= 0 && layoutComponent.RotationView < 90);
                bool IsRotationView_region2 = (layoutComponent.RotationView >= 90 && layoutComponent.RotationView < 180);
                bool IsRotationView_region3 = (layoutComponent.RotationView >= 180 && layoutComponent.RotationView < 270);
                bool IsRotationView_region4 = (layoutComponent.RotationView >= 270 && layoutComponent.RotationView <= 360);
                // IsSenderNameApplicable turns false when the new width or height would not be
                // positive, and then blocks every later size and anchor step. The Dx and Dy flags
                // start true and are only ever set to true here, so their checks below reduce to
                // the region tests.
                bool IsSenderNameApplicable = true;
                bool IsSenderNameDxApplicable = true;
                bool IsSenderNameDyApplicable = true;

                // Width is a fraction of the page, so dx in pixels is divided by pageWidth. Right
                // handles grow the width with +dx. The update is refused if the width would drop
                // to 0 or below, and then nothing further happens.
                if (!done && (IsSenderName_cr | IsSenderName_tr | IsSenderName_br) && IsSenderNameApplicable)
                {
                    if (layoutComponent.WidthView + dx / pageWidth > 0)
                    {
                        IsSenderNameDxApplicable = true;
                        layoutComponent.WidthView += dx / pageWidth;
                        if (layoutComponent.AspectRatioView && !done)
                        {
                            IsSenderNameDyApplicable = true;
                            double oldHeight = layoutComponent.HeightView;
                            // With the lock on, height follows width, and dy is replaced by the
                            // actual height change in pixels. Example: width 0.2 → 0.3, ratio 2,
                            // page height 1000: height 0.1 → 0.15, so dy = 50. done stops the
                            // height step below from running again.
                            layoutComponent.HeightView = layoutComponent.WidthView / aspectRatio;
                            dy = (layoutComponent.HeightView - oldHeight) * pageHeight;
                            done = true;
                        }
                    }
                    else
                    {
                        IsSenderNameApplicable = false;
                    }
                }
                else if (!done && (IsSenderName_cl | IsSenderName_tl | IsSenderName_bl) && IsSenderNameApplicable)
                {
                    // Left handles mirror the right ones: a positive local dx moves the left edge
                    // right, so the width shrinks by dx / pageWidth.
                    if (layoutComponent.WidthView - dx / pageWidth > 0)
                    {
                        IsSenderNameDxApplicable = true;
                        layoutComponent.WidthView -= dx / pageWidth;
                        if (layoutComponent.AspectRatioView && !done)
                        {
                            IsSenderNameDyApplicable = true;
                            double oldHeight = layoutComponent.HeightView;
                            layoutComponent.HeightView = layoutComponent.WidthView / aspectRatio;
                            dy = (layoutComponent.HeightView - oldHeight) * pageHeight;
                            done = true;
                        }
                    }
                    else
                    {
                        IsSenderNameApplicable = false;
                    }
                }
                // Height step for top handles. It runs after the width step, and when a locked
                // corner already set both sizes (done), it is skipped. The condition reduces to
                // "lock off or not yet done".
                if ((IsSenderName_tc | IsSenderName_tl | IsSenderName_tr) && IsSenderNameApplicable)
                {
                    if (!layoutComponent.AspectRatioView || (layoutComponent.AspectRatioView && !done))
                    {
                        // Top handles grow with +dy, the same sign that the stretching branch uses
                        // for the top edge.
                        if (layoutComponent.HeightView + dy / pageHeight > 0)
                        {
                            IsSenderNameDyApplicable = true;
                            layoutComponent.HeightView += dy / pageHeight;
                            if (layoutComponent.AspectRatioView && !done)
                            {
                                IsSenderNameDxApplicable = true;
                                double oldWidth = layoutComponent.WidthView;
                                layoutComponent.WidthView = layoutComponent.HeightView * aspectRatio;
                                dx = (layoutComponent.WidthView - oldWidth) * pageWidth;
                                done = true;
                            }
                        }
                        else
                        {
                            IsSenderNameApplicable = false;
                        }
                    }
                }
                else if ((IsSenderName_bc | IsSenderName_bl | IsSenderName_br) && IsSenderNameApplicable)
                {
                    if (!layoutComponent.AspectRatioView || (layoutComponent.AspectRatioView && !done))
                    {
                        if (layoutComponent.HeightView - dy / pageHeight > 0)
                        {
                            IsSenderNameDyApplicable = true;
                            layoutComponent.HeightView -= dy / pageHeight;
                            if (layoutComponent.AspectRatioView && !done)
                            {
                                IsSenderNameDxApplicable = true;
                                double oldWidth = layoutComponent.WidthView;
                                layoutComponent.WidthView = layoutComponent.HeightView * aspectRatio;
                                dx = (layoutComponent.WidthView - oldWidth) * pageWidth;
                                done = true;
                            }
                        }
                        else
                        {
                            IsSenderNameApplicable = false;
                        }
                    }
                }

                // da and dOrigin are the page-axis shift of the component's centre, rebuilt from
                // the local dx/dy by rotating back through angle. Side handles use half the
                // change; corners use a quarter, which the centre-anchor updates double back to a
                // half when rotated.
                double da;
                double dOrigin;
                // An exact comparison: only a rotation of exactly 0 takes the unrotated path, and
                // there a corner moves the centre by half of dx and dy directly.
                if (angle == 0)
                {
                    da = dx / 2;
                    dOrigin = dy / 2;

                }
                else if (senderName == "cr" || senderName == "cl")
                {
                    // Only the width changed, so the centre moves by half the local x change,
                    // pointed along the rotated x axis. At 90° this becomes da = 0 and dOrigin =
                    // dx/2.
                    da = Math.Cos(angle) * dx / 2;
                    dOrigin = Math.Sin(angle) * dx / 2;

                }
                else if (senderName == "tc" || senderName == "bc")
                {
                    da = -Math.Sin(angle) * dy / 2;
                    dOrigin = Math.Cos(angle) * dy / 2;

                }
                else
                {
                    // For locked bottom corners dy holds height growth, not the raw local drag, so
                    // the sign of the dy term is reversed. This gives the same centre shift as the
                    // unlocked formula, which works from the raw drag.
                    if (layoutComponent.AspectRatioView && (IsSenderName_bl | IsSenderName_br))
                    {
                        da = Math.Cos(angle) * dx / 4 + Math.Sin(angle) * dy / 4;
                        dOrigin = Math.Sin(angle) * dx / 4 - Math.Cos(angle) * dy / 4;
                    }
                    else
                    {
                        da = Math.Cos(angle) * dx / 4 - Math.Sin(angle) * dy / 4;
                        dOrigin = Math.Sin(angle) * dx / 4 + Math.Cos(angle) * dy / 4;
                    }
                }
                // Moves the horizontal centre anchor by the centre shift. At rotation 0, top and
                // bottom centre handles cannot move the centre sideways and are skipped.
                if (layoutComponent.HorizontalAnchorCheckView && IsSenderNameApplicable)
                {
                    if (!(IsSenderName_tc && layoutComponent.RotationView == 0))
                    {
                        if (!(IsSenderName_bc && layoutComponent.RotationView == 0))
                        {
                            // Unrotated components and side handles use da as it is. Rotated
                            // corners hold a quarter-size da, so they double it to get the half
                            // shift.
                            if (layoutComponent.RotationView == 0 || IsSenderName_cr || IsSenderName_cl || IsSenderName_bc || IsSenderName_tc)
                            {
                                layoutComponent.HorizontalAnchorValueView += Convertors.GetConvertedAnchorValue(da, layoutComponent.HorizontalAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormWidthView);
                            }
                            else
                            {
                                layoutComponent.HorizontalAnchorValueView += Convertors.GetConvertedAnchorValue(2 * da, layoutComponent.HorizontalAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormWidthView);
                            }
                        }
                    }
                }
                // Vertical centre anchor, using the same scheme with dOrigin. Side handles at
                // rotation 0 do not move the centre vertically.
                if (layoutComponent.VerticalAnchorCheckView && IsSenderNameApplicable)
                {
                    if (!(IsSenderName_cl && layoutComponent.RotationView == 0))
                    {
                        if (!(IsSenderName_cr && layoutComponent.RotationView == 0))
                        {
                            if (layoutComponent.RotationView == 0 || IsSenderName_cr || IsSenderName_cl || IsSenderName_bc || IsSenderName_tc)
                            {
                                // At rotation 0, locked bottom corners use the reversed-sign
                                // dOrigin from above, so the subtraction here brings the direction
                                // back in line with the unlocked case.
                                if (layoutComponent.RotationView == 0 && ((IsSenderName_br || IsSenderName_bl) && layoutComponent.AspectRatioView))
                                {
                                    layoutComponent.VerticalAnchorValueView -= Convertors.GetConvertedAnchorValue(dOrigin, layoutComponent.VerticalAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormHeightView);
                                }
                                else
                                {
                                    layoutComponent.VerticalAnchorValueView += Convertors.GetConvertedAnchorValue(dOrigin, layoutComponent.VerticalAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormHeightView);
                                }
                            }
                            else
                            {
                                layoutComponent.VerticalAnchorValueView += Convertors.GetConvertedAnchorValue(2 * dOrigin, layoutComponent.VerticalAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormHeightView);
                            }
                        }
                    }
                }

                // Runs only when the size change was accepted, so a refused drag leaves the
                // bounding rectangle and the edge anchors unchanged.
                if (IsSenderNameApplicable)
                {
                    double dXY;
                    // The bounding rectangle is stored in pixels and includes the rotation; the
                    // size fractions are scaled by the page dimensions first.
                    layoutComponent.BoundingRectangleWidthView = GetBoundingRectangleWidth(layoutComponent.WidthView * pageWidth, layoutComponent.HeightView * pageHeight, layoutComponent.RotationView);
                    layoutComponent.BoundingRectangleHeightView = GetBoundingRectangleHeight(layoutComponent.WidthView * pageWidth, layoutComponent.HeightView * pageHeight, layoutComponent.RotationView);
                    // Right anchor update. The first list names the side handles whose drag, at
                    // that rotation quadrant, moves the component's right-most extent. For those
                    // handles the whole width change, 2 * da, comes off the right margin.
                    if (layoutComponent.RightAnchorCheckView)
                    {
                        if ((IsSenderName_cr && IsRotationView_region1) || (IsSenderName_bc && IsRotationView_region2) || (IsSenderName_cl && IsRotationView_region3) || (IsSenderName_tc && IsRotationView_region4) || (IsSenderName_bc && IsRotationView_region1) || (IsSenderName_cl && IsRotationView_region2) || (IsSenderName_tc && IsRotationView_region3) || (IsSenderName_cr && IsRotationView_region4))
                        {
                            // The bottom centre handle at exactly 0° lies in region 1 but changes
                            // only height, so it is excluded here and the right margin stays.
                            if ((IsSenderName_cr || IsSenderName_cl || (IsSenderName_bc && layoutComponent.RotationView != 0) || (IsSenderName_tc && layoutComponent.RotationView != 0)))
                            {
                                layoutComponent.RightAnchorValueView -= Convertors.GetConvertedAnchorValue(2 * da, layoutComponent.RightAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormWidthView);
                            }
                        }
                        else
                        {
                            // Corner handles, and side handles not in the list above, go through
                            // the tables. A handle or region with no matching entry leaves dXY at
                            // 0, so the margin does not move. The right and left tables use only
                            // the first and fourth coefficient slots.
                            dXY = 0;
                            if (IsSenderName_br)
                            {
                                // For locked bottom corners the fourth slot has the opposite sign
                                // from the unlocked table, because there dy holds height growth
                                // instead of the raw drag.
                                if (layoutComponent.AspectRatioView)
                                {
                                    if (IsRotationView_region1 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 0, 1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                    }
                                }
                                else
                                {
                                    if (IsRotationView_region1 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                    }
                                }
                            }
                            if (IsSenderName_tr)
                            {
                                if (IsRotationView_region1 && IsSenderNameDxApplicable)
                                {
                                    dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                }
                                else if (IsRotationView_region3 && IsSenderNameDyApplicable)
                                {
                                    dXY = Convertors.GetAnchorUpdate(0, 0, 0, -1, dx, dy, angle);
                                }
                                else if (IsRotationView_region4 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                {
                                    dXY = Convertors.GetAnchorUpdate(1, 0, 0, -1, dx, dy, angle);
                                }
                            }
                            if (IsSenderName_tl)
                            {
                                if (IsRotationView_region2 && IsSenderNameDxApplicable)
                                {
                                    dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                }
                                else if (IsRotationView_region3 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                {
                                    dXY = Convertors.GetAnchorUpdate(1, 0, 0, -1, dx, dy, angle);
                                }
                                else if (IsRotationView_region4 && IsSenderNameDyApplicable)
                                {
                                    dXY = Convertors.GetAnchorUpdate(0, 0, 0, -1, dx, dy, angle);
                                }
                            }
                            if (IsSenderName_bl)
                            {
                                if (layoutComponent.AspectRatioView)
                                {
                                    if (IsRotationView_region1 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 0, 1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                    }
                                }
                                else
                                {
                                    if (IsRotationView_region1 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                    }
                                }
                            }
                            // Subtracted because growth toward the right edge reduces the right
                            // margin. The converted value uses the component's own percent flag,
                            // unit and form width.
                            layoutComponent.RightAnchorValueView -= Convertors.GetConvertedAnchorValue(dXY, layoutComponent.RightAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormWidthView);
                        }
                    }
                    // Left anchor update. It uses its own list of side handles per quadrant and
                    // adds the change, since moving the left-most extent toward the left edge
                    // shrinks the left margin by a negative amount.
                    if (layoutComponent.LeftAnchorCheckView)
                    {
                        if ((IsSenderName_tc && IsRotationView_region1) || (IsSenderName_cr && IsRotationView_region2) || (IsSenderName_bc && IsRotationView_region3) || (IsSenderName_cl && IsRotationView_region4) || (IsSenderName_cl && IsRotationView_region1) || (IsSenderName_tc && IsRotationView_region2) || (IsSenderName_cr && IsRotationView_region3) || (IsSenderName_bc && IsRotationView_region4))
                        {
                            if ((IsSenderName_cr || IsSenderName_cl || (IsSenderName_bc && layoutComponent.RotationView != 0) || (IsSenderName_tc && layoutComponent.RotationView != 0)))
                            {
                                layoutComponent.LeftAnchorValueView += Convertors.GetConvertedAnchorValue(2 * da, layoutComponent.LeftAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormWidthView);
                            }
                        }
                        else
                        {
                            // Left-margin tables for corners. As with the right anchor, a missing
                            // entry keeps dXY at 0, and the locked bottom-corner tables reverse
                            // the fourth slot's sign.
                            dXY = 0;
                            if (IsSenderName_br)
                            {
                                if (layoutComponent.AspectRatioView)
                                {
                                    if (IsRotationView_region2)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 0, 1, dx, dy, angle);
                                    }
                                }
                                else
                                {
                                    if (IsRotationView_region2 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 0, -1, dx, dy, angle);
                                    }
                                }
                            }
                            if (IsSenderName_tr)
                            {
                                if (layoutComponent.AspectRatioView)
                                {
                                    if (IsRotationView_region1)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                    }
                                }
                                else
                                {
                                    if (IsRotationView_region1 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                    }
                                }
                            }
                            if (IsSenderName_tl)
                            {
                                if (layoutComponent.AspectRatioView)
                                {
                                    if (IsRotationView_region1)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                    }
                                }
                                else
                                {
                                    if (IsRotationView_region1 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                    }
                                }
                            }
                            if (IsSenderName_bl)
                            {
                                if (layoutComponent.AspectRatioView)
                                {
                                    if (IsRotationView_region1)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 0, 1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 1, dx, dy, angle);
                                    }
                                }
                                else
                                {
                                    if (IsRotationView_region1 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 0, -1, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(1, 0, 0, -1, dx, dy, angle);
                                    }
                                }
                            }
                            layoutComponent.LeftAnchorValueView += Convertors.GetConvertedAnchorValue(dXY, layoutComponent.LeftAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormWidthView);
                        }
                    }
                    // Top anchor update. The listed side handles at these quadrants move the
                    // top-most extent, and the full vertical change, 2 * dOrigin, is taken from
                    // the top margin.
                    if (layoutComponent.TopAnchorCheckView)
                    {
                        if ((IsSenderName_cr && IsRotationView_region1) || (IsSenderName_bc && IsRotationView_region2) || (IsSenderName_cl && IsRotationView_region3) || (IsSenderName_tc && IsRotationView_region4) || (IsSenderName_tc && IsRotationView_region1) || (IsSenderName_cr && IsRotationView_region2) || (IsSenderName_bc && IsRotationView_region3) || (IsSenderName_cl && IsRotationView_region4))
                        {
                            // Here the exception is reversed: side handles "cr" and "cl" at
                            // exactly 0° change only width and are excluded, while "tc" and "bc"
                            // always apply.
                            if ((IsSenderName_cr && layoutComponent.RotationView != 0) || (IsSenderName_cl && layoutComponent.RotationView != 0) || IsSenderName_bc || IsSenderName_tc)
                            {
                                layoutComponent.TopAnchorValueView -= Convertors.GetConvertedAnchorValue(2 * dOrigin, layoutComponent.TopAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormHeightView);
                            }
                        }
                        else
                        {
                            // Top-margin tables for corners use only the second and third
                            // coefficient slots. For locked bottom corners the second slot's sign
                            // is reversed to match dy holding height growth.
                            dXY = 0;
                            if (IsSenderName_br)
                            {
                                if (layoutComponent.AspectRatioView)
                                {
                                    if (IsRotationView_region1)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, -1, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, -1, 0, 0, dx, dy, angle);
                                    }
                                }
                                else
                                {
                                    if (IsRotationView_region1 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 0, 0, dx, dy, angle);
                                    }
                                }
                            }
                            if (IsSenderName_tr)
                            {
                                if (layoutComponent.AspectRatioView)
                                {
                                    if (IsRotationView_region1)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 0, 0, dx, dy, angle);
                                    }
                                }
                                else
                                {
                                    if (IsRotationView_region1 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 0, 0, dx, dy, angle);
                                    }
                                }
                            }
                            if (IsSenderName_tl)
                            {
                                if (layoutComponent.AspectRatioView)
                                {
                                    if (IsRotationView_region1)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 0, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 1, 0, dx, dy, angle);
                                    }
                                }
                                else
                                {
                                    if (IsRotationView_region1 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 0, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 1, 0, dx, dy, angle);
                                    }
                                }
                            }
                            if (IsSenderName_bl)
                            {
                                if (layoutComponent.AspectRatioView)
                                {
                                    if (IsRotationView_region2)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, -1, 0, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, -1, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                    }
                                }
                                else
                                {
                                    if (IsRotationView_region2 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 0, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                    }
                                }
                            }
                            // Subtracted because upward growth shrinks the top margin.
                            layoutComponent.TopAnchorValueView -= Convertors.GetConvertedAnchorValue(dXY, layoutComponent.TopAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormHeightView);
                        }
                    }
                    // Bottom anchor update, the mirror of the top update. The change is added
                    // because the margin is measured from the bottom edge.
                    if (layoutComponent.BottomAnchorCheckView)
                    {
                        if ((IsSenderName_cl && IsRotationView_region1) || (IsSenderName_tc && IsRotationView_region2) || (IsSenderName_cr && IsRotationView_region3) || (IsSenderName_bc && IsRotationView_region4) || (IsSenderName_bc && IsRotationView_region1) || (IsSenderName_cl && IsRotationView_region2) || (IsSenderName_tc && IsRotationView_region3) || (IsSenderName_cr && IsRotationView_region4))
                        {
                            if ((IsSenderName_cr && layoutComponent.RotationView != 0) || (IsSenderName_cl && layoutComponent.RotationView != 0) || IsSenderName_bc || IsSenderName_tc)
                            {
                                layoutComponent.BottomAnchorValueView += Convertors.GetConvertedAnchorValue(2 * dOrigin, layoutComponent.BottomAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormHeightView);
                                // Ends the method once the side-handle change has been applied. No
                                // further step follows this block in any path.
                                return;
                            }
                        }
                        else
                        {
                            // Bottom-margin tables for corners. The locked "br" and "bl" entries
                            // reverse the second slot's sign compared with the unlocked ones.
                            dXY = 0;
                            if (IsSenderName_br)
                            {
                                if (layoutComponent.AspectRatioView)
                                {
                                    if (IsRotationView_region1)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, -1, 0, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, -1, 1, 0, dx, dy, angle);
                                    }
                                }
                                else
                                {
                                    if (IsRotationView_region1 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 0, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region3 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 1, 0, dx, dy, angle);
                                    }
                                }
                            }
                            if (IsSenderName_tr)
                            {
                                if (IsRotationView_region2 && IsSenderNameDyApplicable)
                                {
                                    dXY = Convertors.GetAnchorUpdate(0, 1, 0, 0, dx, dy, angle);
                                }
                                else if (IsRotationView_region3 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                {
                                    dXY = Convertors.GetAnchorUpdate(0, 1, 1, 0, dx, dy, angle);
                                }
                                else if (IsRotationView_region4 && IsSenderNameDxApplicable)
                                {
                                    dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                }
                            }
                            if (IsSenderName_tl)
                            {
                                if (IsRotationView_region1 && IsSenderNameDxApplicable)
                                {
                                    dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                }
                                else if (IsRotationView_region2 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                {
                                    dXY = Convertors.GetAnchorUpdate(0, 1, 1, 0, dx, dy, angle);
                                }
                                else if (IsRotationView_region3 && IsSenderNameDyApplicable)
                                {
                                    dXY = Convertors.GetAnchorUpdate(0, 1, 0, 0, dx, dy, angle);
                                }
                            }
                            if (IsSenderName_bl)
                            {
                                if (layoutComponent.AspectRatioView)
                                {
                                    if (IsRotationView_region1)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, -1, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, -1, 0, 0, dx, dy, angle);
                                    }
                                }
                                else
                                {
                                    if (IsRotationView_region1 && IsSenderNameDxApplicable && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region2 && IsSenderNameDxApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 0, 1, 0, dx, dy, angle);
                                    }
                                    else if (IsRotationView_region4 && IsSenderNameDyApplicable)
                                    {
                                        dXY = Convertors.GetAnchorUpdate(0, 1, 0, 0, dx, dy, angle);
                                    }
                                }
                            }
                            layoutComponent.BottomAnchorValueView += Convertors.GetConvertedAnchorValue(dXY, layoutComponent.BottomAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, layoutComponent.FormHeightView);
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Adds to RotationView the angle the mouse swept around the component's centre between the
        /// old and new positions. Mouse coordinates are compared with a centre whose Y has been
        /// flipped into top-down form. The result stays in [0, 360) when it starts there.
        /// </summary>
        public static void Rotate(LayoutComponent layoutComponent, double mouseNewPositionX, double mouseNewPositionY, double mouseOldPositionX, double mouseOldPositionY, double pageWidth, double pageHeight, HorizontalAnchorType horizontalAnchor, VerticalAnchorType verticalAnchor)
        {
            double boundingRectangleWidth = GetBoundingRectangleWidth(layoutComponent.WidthView * pageWidth, layoutComponent.HeightView * pageHeight, layoutComponent.RotationView);
            double boundingRectangleHeight = GetBoundingRectangleHeight(layoutComponent.WidthView * pageWidth, layoutComponent.HeightView * pageHeight, layoutComponent.RotationView);
            // GetObjectPosition gives the centre with Y measured up from the page bottom.
            // Subtracting it from pageHeight puts it in the same top-down frame as the mouse.
            Point cornerPoint = GetObjectPosition(layoutComponent, pageWidth, pageHeight, horizontalAnchor, verticalAnchor);
            cornerPoint = new Point(cornerPoint.X, pageHeight - cornerPoint.Y);
            double alpha = Math.Atan2(mouseNewPositionY - cornerPoint.Y, mouseNewPositionX - cornerPoint.X);
            // Old angle minus new angle, in degrees. Example: centre (100,100), old mouse
            // (200,100) at 0°, new mouse (100,0) at -90°, gives beta = 90. Because the frame is
            // top-down, that is an anticlockwise turn on screen.
            double beta = Math.Atan2(mouseOldPositionY - cornerPoint.Y, mouseOldPositionX - cornerPoint.X) * 180 / Math.PI - alpha * 180 / Math.PI;
            // Atan2 results lie in (-180, 180] degrees, so their difference lies in (-360, 360).
            // One +360 brings it into [0, 360), and an anticlockwise sweep is stored as a large
            // positive step.
            if (beta < 0)
            {
                beta += 360;
            }
            layoutComponent.RotationView += beta;
            // The sum is below 720, so one subtraction is enough to return to [0, 360).
            if (layoutComponent.RotationView >= 360)
            {
                layoutComponent.RotationView -= 360;
            }
        }

        /// <summary>
        /// Turns a mouse move into an anchor shift. The caller keeps the previous mouse position in
        /// its own variables and passes them by ref.
        /// </summary>
        public static void Translate(LayoutComponent layoutComponent, ref double mouseOldPositionX, ref double mouseOldPositionY, double mouseNewPositionX, double mouseNewPositionY)
        {
            System.Windows.Vector translation = new System.Windows.Vector();
            // double.MinValue marks "no previous position". The old position is set to the new
            // one, so the first call moves nothing. After that the caller must store the new
            // position itself, because this method updates it only in this case.
            if (mouseOldPositionX == double.MinValue || mouseOldPositionY == double.MinValue)
            {
                mouseOldPositionX = mouseNewPositionX;
                mouseOldPositionY = mouseNewPositionY;
            }
            // Example: old (10,20), new (15,18) gives a translation of (5,-2). With the signs in
            // UpdateAnchorsValues, the left anchor grows by 5 px and the top anchor falls by 2 px.
            translation.X = mouseNewPositionX - mouseOldPositionX;
            translation.Y = mouseNewPositionY - mouseOldPositionY;
            UpdateAnchorsValues(layoutComponent, translation.X, translation.Y);
        }

        /// <summary>
        /// Width of the axis-aligned box around a rectangle turned by angle degrees. Example: 100 ×
        /// 50 at 90° gives 50, and at 45° gives about 106.07.
        /// </summary>
        public static double GetBoundingRectangleWidth(double oldWidth, double oldHeight, double angle)
        {
            return Math.Abs(Math.Cos(angle * Math.PI / 180)) * oldWidth + Math.Abs(Math.Sin(angle * Math.PI / 180)) * oldHeight;
        }

        /// <summary>
        /// Height of the same box. 100 × 50 at 90° gives 100, so the width and height formulas swap
        /// roles at right angles.
        /// </summary>
        public static double GetBoundingRectangleHeight(double oldWidth, double oldHeight, double angle)
        {
            return Math.Abs(Math.Sin(angle * Math.PI / 180)) * oldWidth + Math.Abs(Math.Cos(angle * Math.PI / 180)) * oldHeight;
        }

        /// <summary>
        /// Returns the component's centre in page pixels, with Y measured up from the bottom edge.
        /// It is rebuilt from the anchors and the stretched bounding-box size. An axis with no
        /// enabled anchor gets position 0.
        /// </summary>
        public static Point GetObjectPosition(LayoutComponent layoutComponent, double pageWidth, double pageHeight, HorizontalAnchorType horizontalAnchor, VerticalAnchorType verticalAnchor)
        {
            double positionX = 0;
            double positionY = 0;
            // Object size as a fraction of the page. It multiplies in both the user stretch and
            // the rotation stretch, so the centre offset matches the size as drawn.
            double objectWidth = layoutComponent.BoundingRectangleWidthView / pageWidth * layoutComponent.XStretchingView * layoutComponent.RotationXStretchingView;
            double objectHeight = layoutComponent.BoundingRectangleHeightView / pageHeight * layoutComponent.YStretchingView * layoutComponent.RotationYStretchingView;
            if (layoutComponent.LeftAnchorCheckView && layoutComponent.RightAnchorCheckView)
            {
                // With both side anchors enabled, the caller picks which one to measure from. The
                // enum's zero value is handled the same as Left, so passing default measures from
                // the left margin.
                if (horizontalAnchor == HorizontalAnchorType.Left || horizontalAnchor == default(HorizontalAnchorType))
                {
                    // Centre = left margin + half the width. Example: margin 0.1 and width 0.2
                    // give 0.2, i.e. 120 px on a 600 px page.
                    positionX = objectWidth / 2 + Convertors.GetAnchorValue(layoutComponent.LeftAnchorPercentView, layoutComponent.LeftAnchorValueView, layoutComponent.FormWidthView, (MeasurementUnit)layoutComponent.UnitView.Index);
                }
                else
                {
                    // Measured from the right: 1 minus the right margin minus half the width.
                    positionX = 1 - objectWidth / 2 - Convertors.GetAnchorValue(layoutComponent.RightAnchorPercentView, layoutComponent.RightAnchorValueView, layoutComponent.FormWidthView, (MeasurementUnit)layoutComponent.UnitView.Index);
                }
            }
            else if (layoutComponent.LeftAnchorCheckView)
            {
                positionX = objectWidth / 2 + Convertors.GetAnchorValue(layoutComponent.LeftAnchorPercentView, layoutComponent.LeftAnchorValueView, layoutComponent.FormWidthView, (MeasurementUnit)layoutComponent.UnitView.Index);
            }
            else if (layoutComponent.RightAnchorCheckView)
            {
                positionX = 1 - objectWidth / 2 - Convertors.GetAnchorValue(layoutComponent.RightAnchorPercentView, layoutComponent.RightAnchorValueView, layoutComponent.FormWidthView, (MeasurementUnit)layoutComponent.UnitView.Index);
            }
            if (layoutComponent.TopAnchorCheckView && layoutComponent.BottomAnchorCheckView)
            {
                if (verticalAnchor == VerticalAnchorType.Top || verticalAnchor == default(VerticalAnchorType))
                {
                    // Y grows upward, so a top margin is taken away from 1. Example: top 0.1 and
                    // height 0.2 give 1 - 0.1 - 0.1 = 0.8.
                    positionY = 1 - objectHeight / 2 - Convertors.GetAnchorValue(layoutComponent.TopAnchorPercentView, layoutComponent.TopAnchorValueView, layoutComponent.FormHeightView, (MeasurementUnit)layoutComponent.UnitView.Index);
                }
                else
                {
                    positionY = objectHeight / 2 + Convertors.GetAnchorValue(layoutComponent.BottomAnchorPercentView, layoutComponent.BottomAnchorValueView, layoutComponent.FormHeightView, (MeasurementUnit)layoutComponent.UnitView.Index);
                }
            }
            else if (layoutComponent.TopAnchorCheckView)
            {
                positionY = 1 - objectHeight / 2 - Convertors.GetAnchorValue(layoutComponent.TopAnchorPercentView, layoutComponent.TopAnchorValueView, layoutComponent.FormHeightView, (MeasurementUnit)layoutComponent.UnitView.Index);
            }
            else if (layoutComponent.BottomAnchorCheckView)
            {
                positionY = objectHeight / 2 + Convertors.GetAnchorValue(layoutComponent.BottomAnchorPercentView, layoutComponent.BottomAnchorValueView, layoutComponent.FormHeightView, (MeasurementUnit)layoutComponent.UnitView.Index);
            }
            // Centre anchors are checked last and override any edge-based value on the same axis.
            // Their value is an offset from the page middle (0.5).
            if (layoutComponent.VerticalAnchorCheckView)
            {
                positionY = 0.5 + Convertors.GetAnchorValue(layoutComponent.VerticalAnchorPercentView, layoutComponent.VerticalAnchorValueView, layoutComponent.FormHeightView, (MeasurementUnit)layoutComponent.UnitView.Index);
            }
            if (layoutComponent.HorizontalAnchorCheckView)
            {
                positionX = 0.5 + Convertors.GetAnchorValue(layoutComponent.HorizontalAnchorPercentView, layoutComponent.HorizontalAnchorValueView, layoutComponent.FormWidthView, (MeasurementUnit)layoutComponent.UnitView.Index);
            }
            // Scales the fractions back to pixels with the page size the caller passed in.
            return new Point(positionX * pageWidth, positionY * pageHeight);
        }

        /// <summary>
        /// Ratio of the free width between the left and right margins now to that at the initial
        /// form width. It is 1 unless both side anchors are enabled and stretching is allowed.
        /// </summary>
        public static double CalculateHorizontalSkew(LayoutComponent layoutComponent)
        {
            double ratioX = 1;
            if (layoutComponent.LeftAnchorCheckView && layoutComponent.RightAnchorCheckView && layoutComponent.AllowStretchingView)
            {
                double initialAnchorsFraction = Convertors.GetAnchorValue(layoutComponent.LeftAnchorPercentView, layoutComponent.LeftAnchorValueView, layoutComponent.InitialFormWidthView, (MeasurementUnit)layoutComponent.UnitView.Index)
                    + Convertors.GetAnchorValue(layoutComponent.RightAnchorPercentView, layoutComponent.RightAnchorValueView, layoutComponent.InitialFormWidthView, (MeasurementUnit)layoutComponent.UnitView.Index);
                double anchorsFraction = Convertors.GetAnchorValue(layoutComponent.LeftAnchorPercentView, layoutComponent.LeftAnchorValueView, layoutComponent.FormWidthView, (MeasurementUnit)layoutComponent.UnitView.Index)
                    + Convertors.GetAnchorValue(layoutComponent.RightAnchorPercentView, layoutComponent.RightAnchorValueView, layoutComponent.FormWidthView, (MeasurementUnit)layoutComponent.UnitView.Index);
                // Example: margins take 0.2 of an initial width of 1000 (800 free) and 0.25 of a
                // current width of 1200 (900 free), giving 900 / 800 = 1.125.
                ratioX = (1 - anchorsFraction) * layoutComponent.FormWidthView / ((1 - initialAnchorsFraction) * layoutComponent.InitialFormWidthView);
            }
            return ratioX;
        }

        /// <summary>
        /// Vertical counterpart of CalculateHorizontalSkew, comparing the free height between the
        /// top and bottom margins with that at the initial form height. It returns 1 unless both
        /// vertical edge anchors are enabled and stretching is allowed.
        /// </summary>
        public static double CalculateVerticalSkew(LayoutComponent layoutComponent)
        {
            double ratioY = 1;
            if (layoutComponent.TopAnchorCheckView && layoutComponent.BottomAnchorCheckView && layoutComponent.AllowStretchingView)
            {
                double initialAnchorsFraction = Convertors.GetAnchorValue(layoutComponent.TopAnchorPercentView, layoutComponent.TopAnchorValueView, layoutComponent.InitialFormHeightView, (MeasurementUnit)layoutComponent.UnitView.Index)
                    + Convertors.GetAnchorValue(layoutComponent.BottomAnchorPercentView, layoutComponent.BottomAnchorValueView, layoutComponent.InitialFormHeightView, (MeasurementUnit)layoutComponent.UnitView.Index);
                double anchorsFraction = Convertors.GetAnchorValue(layoutComponent.TopAnchorPercentView, layoutComponent.TopAnchorValueView, layoutComponent.FormHeightView, (MeasurementUnit)layoutComponent.UnitView.Index)
                    + Convertors.GetAnchorValue(layoutComponent.BottomAnchorPercentView, layoutComponent.BottomAnchorValueView, layoutComponent.FormHeightView, (MeasurementUnit)layoutComponent.UnitView.Index);
                ratioY = (1 - anchorsFraction) * layoutComponent.FormHeightView / ((1 - initialAnchorsFraction) * layoutComponent.InitialFormHeightView);
            }
            return ratioY;
        }

        /// <summary>
        /// Adds the same amount to both margins of each enabled anchor pair. It converts with the
        /// formWidth and formHeight passed in, not the component's own form size. A positive width
        /// narrows the gap between the left and right anchors by twice that amount; a pair with one
        /// anchor off is left unchanged.
        /// </summary>
        public static void UpdateAnchorsValuesByPairs(LayoutComponent layoutComponent, double width, double height, double formWidth, double formHeight)
        {
            bool RotationView_region1 = (layoutComponent.RotationView >= 0 && layoutComponent.RotationView < 90);
            bool RotationView_region2 = (layoutComponent.RotationView >= 90 && layoutComponent.RotationView < 180);
            bool RotationView_region3 = (layoutComponent.RotationView >= 180 && layoutComponent.RotationView < 270);
            bool RotationView_region4 = (layoutComponent.RotationView >= 270 && layoutComponent.RotationView <= 360);

            double convertedVal = 0;
            // Both anchors of the pair must be enabled. A single side anchor is not touched, so a
            // lone left or right margin keeps its value.
            if (layoutComponent.RightAnchorCheckView && layoutComponent.LeftAnchorCheckView)
            {
                convertedVal = width;
                layoutComponent.RightAnchorValueView += Convertors.GetConvertedAnchorValue(convertedVal, layoutComponent.RightAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, formWidth);
                layoutComponent.LeftAnchorValueView += Convertors.GetConvertedAnchorValue(convertedVal, layoutComponent.LeftAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, formWidth);
            }
            // Same rule for the top and bottom pair, converted against formHeight.
            if (layoutComponent.TopAnchorCheckView && layoutComponent.BottomAnchorCheckView)
            {
                convertedVal = height;
                layoutComponent.BottomAnchorValueView += Convertors.GetConvertedAnchorValue(convertedVal, layoutComponent.BottomAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, formHeight);
                layoutComponent.TopAnchorValueView += Convertors.GetConvertedAnchorValue(convertedVal, layoutComponent.TopAnchorPercentView, (MeasurementUnit)layoutComponent.UnitView.Index, formHeight);
            }
        }
    }
}
