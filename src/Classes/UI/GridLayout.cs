/*
 * Arranges the active children of a transform into rows and columns, either at once through Layout
 * or deferred through LayoutLater. LayoutLater arms a two-frame counter that Update counts down
 * before laying out. Each pass measures child bounds into per-row and per-column sizes, adds
 * spacing and derives the total content size. It then offsets the start by the chosen anchors and
 * places each child at the center of its cell through a replaceable setter. Callbacks queued while
 * a deferred layout waits run after the next real pass, and helpers schedule relayouts for parent
 * grids and, innermost first, for nested child grids.
 */
using System;
using System.Linq;
using TaldaRio.Extensions;
using static TaldaRio.UI.UITypes;
using UnityEngine;

namespace TaldaRio
{
    [ExecuteInEditMode]
    public class GridLayout : MonoBehaviour
    {
        public enum Orientation
        {
            Horizontal,
            Vertical
        }

        public enum Anchor
        {
            TopOrLeft,
            Center,
            BottomOrRight,
        }

        public delegate void TransformPositionSetterDelegte(int index, Transform transform, Vector2 pos, Bounds bounds, ScrollDirection mode);

        [Header("Configuration")]
        public Orientation RowOrientation;
        public int MaxCols = 1;
        public ScrollDirection Mode = ScrollDirection.Free;
        public Anchor AnchorX = Anchor.Center;
        public Anchor AnchorY = Anchor.Center;
        public float RowSpacing;
        public float ColSpacing;
        /// <summary>
        /// Replace to change placement; the default centers each child's bounds on its cell.
        /// </summary>
        public TransformPositionSetterDelegte TransformPositionSetter = SetTransformPosition;
        /// <summary>
        /// Raised at the end of each pass that positioned children; a grid with no children returns
        /// before reaching it.
        /// </summary>
        public Action OnLayoutFinished;

        [Header("Debug")]
        public bool EnableDebug;
        
        #region Layout Later

        #region Fields

        /// <summary>
        /// Cuenta los frames para esperar a realizar el layout
        /// Si vale -1, significa que layoutLater no está llamado por lo que podemos volver a llamarlo;
        /// </summary>
        private int pendingLayoutTimer = -1;
        private Action pendingLayoutCallback;

        #endregion

        #region Properties

        /// <summary>
        /// Devuelve true si ya se ha llamado a LayoutLater, si no estuviera activo el objeto
        /// al que pertenecía la grid, no se realizaría el Layout.
        /// </summary>
        public bool LayoutPending
        {
            // True only while the countdown is above zero. When Update brings it to 0 this turns
            // false, so the Layout call made from Update actually runs the pass.
            get { return pendingLayoutTimer > 0; }
        }

        #endregion

        #endregion
        
        #region Debug

        [Header("Debug (editor only)")]
        public bool ForceLayoutEveryFrame;
        #endregion
     
        private void OnStart()
        {
            Layout();
        }

        /// <summary>
        /// Relayoutea al lanzar un callback dentro del siguiente update
        /// </summary>
        public void LayoutLater(Action callback = null)
        {
            // A second call while waiting does not restart the countdown; it only adds its
            // callback to the queue.
            if (LayoutPending)
            {
                if (EnableDebug)
                {
                    Debug.LogWarning("LayoutLater already called");
                }
                pendingLayoutCallback += callback;
                return;
            }

            if (EnableDebug)
            {
                Debug.LogWarning("LayoutLater");
            }
            // Update decrements this once per frame, so the layout runs on the second Update after
            // this call.
            pendingLayoutTimer = 2;
            pendingLayoutCallback = callback;
        }

        public void LayoutLaterParents()
        {
            // Collects this grid plus each GridLayout found on the transforms returned by
            // Parents(), skipping those without one, and wraps each one's LayoutLater for
            // Cont.ForEach.
            var allGrids = EnumerableUtils.Cons(this, transform.Parents()
                .Select((p) => p.GetComponent<GridLayout>())
                .Where((p) => p != null));

            Cont.ForEach(allGrids, (p) => Cont.MapCont(Cont.From(new Action<Action>(p.LayoutLater)),
                (_) => true)
            );
        }

        public void LayoutLaterChildren(int maxDepth = -1)
        {
            // The helper schedules the child grids. This grid waits two frames plus the deepest
            // nesting found, so it lays out after all of them.
            int maxGridDepth = LayoutLaterChildrenHelper(transform, maxDepth);
            this.WaitForFramesAndExec(2 + maxGridDepth, Layout);
        }

        /// <summary>
        /// Returns how many grid levels lie below self, and each child grid waits 2 frames plus its
        /// own nested depth, so innermost grids go first. Example: this grid holds grid A, which
        /// holds grid B, so B waits 2 frames, A waits 3 and this grid 4. A maxDepth of -1 never
        /// reaches 0 and recurses without limit, while 0 stops descent. Only children carrying a
        /// GridLayout raise the returned depth.
        /// </summary>
        private int LayoutLaterChildrenHelper(Transform self, int maxDepth)
        {
            int maxDepthCount = self.GetComponent<GridLayout>() != null ? 1 : 0;
            int maxDepthOthers = 0;
            foreach (var child in self.Children())
            {
                int maxDepthChild = 0;
                if (maxDepth != 0)
                {
                    maxDepthChild = LayoutLaterChildrenHelper(child, maxDepth - 1);
                }

                var grid = child.GetComponent<GridLayout>();
                if (grid != null)
                {
                    maxDepthOthers = Math.Max(maxDepthOthers, maxDepthCount + maxDepthChild);
                    grid.WaitForFramesAndExec(2 + maxDepthChild, grid.Layout);
                }
            }

            return maxDepthOthers;
        }

        /// <summary>
        /// If thre is not an already pending layout, immediately relayouts and call teh relayout callback.
        /// Otherwise, adds this callback to the already pending relayout.
        /// </summary>
        public void Layout()
        {
            Layout(null);
        }

        /// <summary>
        /// While a deferred layout is pending this does not lay out and only queues the callback
        /// for that pass. Otherwise it lays out now, then runs queued callbacks before the given
        /// one.
        /// </summary>
        public void Layout(Action callback)
        {
            if (!LayoutPending)
            {
                LayoutInternal();
                if (pendingLayoutCallback != null)
                {
                    pendingLayoutCallback();
                    pendingLayoutCallback = null;
                }

                if (callback != null)
                {
                    callback();
                }
            }
            else if (callback != null)
            {
                pendingLayoutCallback += callback;
            }
        }

        private void LayoutInternal()
        {
            // An empty grid only clears the pending state and skips sizing and OnLayoutFinished,
            // but Layout still runs the callbacks afterwards.
            if (transform.childCount == 0)
            {
                if (EnableDebug)
                {
                    Debug.LogWarning("LayoutInternal has no childern to layout");
                }
                
                pendingLayoutTimer = -1;
                return;
            }

            // before doing layout, rotation must be reset
            // Done to support grids moved in zet axis
            var currentRot = gameObject.transform.rotation;
            gameObject.transform.rotation = Quaternion.identity;

            if (EnableDebug)
                Debug.LogWarning("LayoutInternal");
            int numChildren = 0;
            // Only active children with bounds are counted, and their enumeration index is the one
            // turned into row and column ids in both passes.
            transform.ActiveChildrenWithBounds().ForEach((_) => numChildren++);

            int numCols = numChildren >= MaxCols ? MaxCols : numChildren;
            // Rows round up: 5 children with MaxCols 2 give 2 columns and 3 rows, and 1 child with
            // MaxCols 3 gives 1 column and 1 row.
            int numRows = numChildren % MaxCols == 0 ? numChildren / MaxCols : numChildren / MaxCols + 1;
            var rowSize = new float[numRows];
            var colSize = new float[numCols];
            // Sized by all children, but written and read by the index among active children with
            // bounds, which stays within it.
            var childBounds = new Bounds[transform.childCount];
            float maxLabelHeight = .0f;
            ComputeLayoutSize(rowSize, colSize, childBounds, ref maxLabelHeight);

            // Counts total size
            float totalRowSize = .0f;
            for (var i = 0; i < rowSize.Length; i++)
            {
                // Spacing is added on both sides of each cell, so a 10-unit row with RowSpacing 1
                // becomes 12.
                rowSize[i] += 2 * RowSpacing;
                totalRowSize += rowSize[i];
            }

            float totalColSize = .0f;
            for (var i = 0; i < colSize.Length; i++)
            {
                colSize[i] += 2 * ColSpacing;
                totalColSize += colSize[i];
            }
            // Rows stack along y when Horizontal and along x when Vertical, so the totals swap
            // into x and y.
            var contentSize = RowOrientation == Orientation.Horizontal ? new Vector2 { x = totalColSize, y = totalRowSize } :
                                                                         new Vector2 { x = totalRowSize, y = totalColSize };

            DoLayout(contentSize, rowSize, colSize, childBounds, maxLabelHeight);

            // restore rotation
            gameObject.transform.rotation = currentRot;

            pendingLayoutTimer = -1;
        }

        /// <summary>
        /// Gives each row its largest child extent and each column its largest extent, using height
        /// for rows and width for columns when Horizontal, and the reverse when Vertical. Returns
        /// the tallest height among children carrying a tk2dTextMesh, starting from the passed
        /// value.
        /// </summary>
        public void ComputeLayoutSize(float[] rowSize, float[] colSize, Bounds[] childBounds, ref float maxLabelHeight)
        {
            float currentRowSize = .0f;
            maxLabelHeight = transform.ActiveChildrenWithBounds()
                .Aggregate(maxLabelHeight, (acc, i, child) =>
                {
                    childBounds[i] = CalcBounds(child);
                    var childSize = childBounds[i].size;
                    var rowId = i / MaxCols;
                    var colId = i % MaxCols;
                    if (colId == 0)
                    {
                        // At a row's first cell the entry is set from currentRowSize, which stays
                        // 0 here, so each row's maximum starts from zero.
                        rowSize[rowId] = currentRowSize;
                        currentRowSize = .0f;
                    }

                    if (RowOrientation == Orientation.Horizontal)
                    {
                        rowSize[rowId] = Math.Max(rowSize[rowId], childSize.y);
                        colSize[colId] = Math.Max(colSize[colId], childSize.x);
                    }
                    else
                    {
                        rowSize[rowId] = Math.Max(rowSize[rowId], childSize.x);
                        colSize[colId] = Math.Max(colSize[colId], childSize.y);
                    }
                    return child.HasComponent<tk2dTextMesh>() ? Math.Max(acc, childSize.y) : acc;
                });
        }

       
        /// <summary>
        /// Takes the child's largest bounds and hands the grid's lossyScale to ScaleInverse before
        /// they are used as cell sizes.
        /// </summary>
        private Bounds CalcBounds(Transform child)
        {
            return child.GetMaxBounds().ScaleInverse(transform.lossyScale);
        }

        private void DoLayout(Vector2 contentSize, float[] rowSize, float[] colSize, Bounds[] childBounds, float maxLabelHeight)
        {
            float rowOrientationSceneOffset = RowOrientation == Orientation.Horizontal ? ApplyAnchor(AnchorY, contentSize.y) : ApplyAnchor(AnchorX, contentSize.x);

            float initialColOrientationOffset = RowOrientation == Orientation.Horizontal ? ApplyAnchor(AnchorX, contentSize.x) : ApplyAnchor(AnchorY, contentSize.y);

            float rowOrientationOffset = rowOrientationSceneOffset;
            float colOrientationOffset = initialColOrientationOffset;

            transform.ActiveChildrenWithBounds().ForEach((i, child) =>
            {
                if (EnableDebug)
                    Debug.LogWarning("DoLayout: " + i);
                var rowId = i / MaxCols;
                var colId = i % MaxCols;
                if (colId == 0)
                {
                    colOrientationOffset = initialColOrientationOffset;
                    if (rowId > 0)
                    {
                        rowOrientationOffset += rowSize[rowId - 1];
                    }
                }


                float x, y;
                if (RowOrientation == Orientation.Horizontal)
                {
                    // Children sit at cell centers. With Horizontal rows, centered anchors,
                    // content width 20 and two 10-wide columns, the start is -10 and the two x
                    // values are -5 and 5.
                    x = colOrientationOffset + colSize[colId] / 2;
                    y = rowOrientationOffset + rowSize[rowId] / 2;
                }
                else
                {
                    x = rowOrientationOffset + rowSize[rowId] / 2;
                    y = colOrientationOffset + colSize[colId] / 2;
                }
                // y is negated so later rows go downward in local space.
                TransformPositionSetter(i, child, new Vector2(x, -y), childBounds[i], Mode);
                colOrientationOffset += colSize[colId];
            });
            if (OnLayoutFinished != null)
            {
                OnLayoutFinished();
            }
        }

        /// <summary>
        /// Start offset along one axis: TopOrLeft starts at the origin, Center shifts back by half
        /// the size and BottomOrRight by the whole size; any other value throws.
        /// </summary>
        private static float ApplyAnchor(Anchor anchor, float contentSize)
        {
            switch (anchor)
            {
                case Anchor.TopOrLeft:
                    return 0f;
                case Anchor.Center:
                    return -contentSize / 2f;
                case Anchor.BottomOrRight:
                    return -contentSize;
                default:
                    throw new ArgumentOutOfRangeException("anchor");
            }
        }

        public static void SetTransformPosition(int index, Transform transform, Vector2 pos, Bounds bounds, ScrollDirection mode)
        {
            // Moves the child so that its bounds center, rather than its pivot, lands on pos, by
            // adding the pivot-to-center offset in parent space. Assigning a Vector2 sets local z
            // to 0.
            Vector2 localMiddlePos = transform.parent.InverseTransformPoint(bounds.center);
            Vector2 localPos = transform.localPosition;
            Vector2 offset = localPos - localMiddlePos;

            transform.localPosition = ClearAxis(pos + offset, transform.localPosition, mode);
        }

        public static Vector2 ClearAxis(Vector2 newPos, Vector2 oldPos, ScrollDirection mode)
        {
            // Free keeps both axes, Horizontal restores the old y, and any other mode restores the
            // old x.
            if (mode != ScrollDirection.Free)
            {
                if (mode == ScrollDirection.Horizontal)
                {
                    newPos.y = oldPos.y;
                }
                else
                {
                    newPos.x = oldPos.x;
                }
            }
            return newPos;
        }

        private void Update()
        {
            bool layout = false;
            if (LayoutPending)
            {
                // Counts down once per frame while pending. At 0 the pass runs and LayoutInternal
                // resets the timer to -1.
                --pendingLayoutTimer;
                layout = layout || pendingLayoutTimer == 0;
            }

            if (layout)
                Layout();
        }
    }
}
