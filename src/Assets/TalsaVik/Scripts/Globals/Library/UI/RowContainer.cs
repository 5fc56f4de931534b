/*
 * Lays out a horizontally scrolling grid of clones of CellContent, filling each column top to
 * bottom, and keeps their visibility and order in step with scrolling. BuildGrid clears earlier
 * cells and spawns the clones under the scroll panel's content. InitializeGrid then waits for a
 * grid layout pass before it records each cell's laid-out position as a slot, names and tilts the
 * cell and calls OnCellInit. Sorting and visibility are deferred: SortCells and RefreshCells only
 * raise flags, and OnLateUpdate acts on them. A sort reorders the Cells list through SortMethod
 * and moves each cell onto the cached slot for its new index, and ResetOrder restores the build
 * order.
 */
using UnityEngine;
using System;
using TaldaRio.Extensions;
using TaldaRio.UI;
using TaldaRio.UI.Behaviours;
using static TaldaRio.UI.UITypes;
using System.Collections.Generic;

//-------------------------------------------------------------------------
//-------------------------------------------------------------------------
namespace TaldaRio
{
    public class RowContainer : Node
    {
        /// <summary>
        /// Receives the spawned cell, its column and row, and its index in build order.
        /// </summary>
        public delegate void OnCellInitDelegate(GameObject cellContent, int col, int row, int pos);
        public delegate void OnInitFinishedDelegate();
        /// <summary>
        /// Follows the IComparer convention: negative, zero or positive for a before, equal to or
        /// after b.
        /// </summary>
        public delegate int SortMethodDelegate(GameObject a, GameObject b);


        /// <summary>
        /// Added recursively to the sorting order of the whole container once every cell has been
        /// initialised.
        /// </summary>
        public int SortingOrderOffet = 0;

        /// <summary>
        /// Set by BuildGrid, overwritten by ComputeExtents and reset to zero by Clear.
        /// </summary>
        public int Rows { get; private set; }
        public int Columns { get; private set; }
        public float Scale { get; private set; }
        public int CellCount { get; private set; }
        /// <summary>
        /// A value of (-1, -1) means not yet measured; InitializeGrid then takes the renderer
        /// bounds of the first cell it handles.
        /// </summary>
        public Vector2 CellSize { get; private set; }
        public bool IsBuilding { get; private set; }
        /// <summary>
        /// Set by RefreshCells and cleared by RefreshVisibility, which OnLateUpdate runs while this
        /// flag is set.
        /// </summary>
        public bool RefreshVisibilityPending { get; private set; }
        public bool SortPending { get; private set; }
        public ScrollPanel ScrollPanel { get; private set; }
        public ScrollSnap ScrollSnap { get; private set; }
        public ProceduralBounds ViewBounds { get; private set; }
        public SortMethodDelegate SortMethod;


        public GameObject CellContent = null;
        /// <summary>
        /// SortIndex and SortLength mark the range of Cells that a sort covers; after a build they
        /// span the whole list, and RefreshVisibility also walks the first SortLength cells.
        /// </summary>
        public int SortIndex = 0;
        public int SortLength = 0;
        public OnCellInitDelegate OnCellInit;
        public OnInitFinishedDelegate OnInitFinished;


        public float MarginH = 10f;
        public float MarginV = 10f;
        public float RowDisplacement = -0.25f;
        /// <summary>
        /// The random tilt range is widened to include zero, so RotationMin 2 with RotationMax 4
        /// gives angles from 0 to 4 degrees.
        /// </summary>
        public float RotationMin = -4f;
        public float RotationMax = 4f;
        /// <summary>
        /// When false, cells fill columns first: with 2 rows, indices 0 and 1 go in column 0,
        /// indices 2 and 3 in column 1.
        /// </summary>
        private bool RowMajorOrder = false;

        /// <summary>
        /// Cells holds the current display order, and CellsInitial is a snapshot of the build order
        /// used by ResetOrder.
        /// </summary>
        public List<GameObject> Cells = new List<GameObject>();
        public List<GameObject> CellsInitial = new List<GameObject>();
        /// <summary>
        /// Laid-out position of each slot by index; after a sort or reset, the cell at index i is
        /// moved to positionCache[i].
        /// </summary>
        private Vector3[] positionCache = new Vector3[0];
        /// <summary>
        /// Maps each cell to its current slot index; Dictionary.Add throws on a duplicate key, so
        /// it has to be emptied by Clear before a new build.
        /// </summary>
        private Dictionary<GameObject, int> indexCache = new Dictionary<GameObject, int>();
        private CellSorter sorter = new CellSorter();
        public int SpawnRate = 20;
        public float Width { get; private set; }
        public float Height { get; private set; }

        public bool DeactivateOnHidden = false;



        /// <summary>
        /// Earliest Time.time at which a pending sort may run.
        /// </summary>
        private float nextSort = 0;
        /// <summary>
        /// Read once from the camera named GameCamera; GameObject.Find returns null when no such
        /// object is active, and this line then throws.
        /// </summary>
        private float cameraWidth;
        private float cameraWidthHalf;


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        protected override void OnAwake()
        {
            base.OnAwake();

            DebugUtils.Assert(CellContent != null, "RowContainer ({0}) is missing it's 'CellContent'", this.GetGameObjectPath());



            // The sorter reaches SortMethod through its owner, so the owner is set before any sort
            // can run.
            sorter.Owner = this;

            ScrollZone zone = GetComponent<ScrollZone>();
            if (zone != null)
            {
                Debug.Log(":RowContainer: Destroying deprecated ScrollZone");
                GameObject.DestroyImmediate(zone);
            }

            // Marks the cell size as unmeasured so the first build measures it.
            ResetCellSize();

            ScrollPanel = this.GetOrAddComponent<ScrollPanel>();
            // Every scroll movement schedules a visibility refresh; OnDie removes this handler.
            ScrollPanel.OnPositionChanged += OnScrolled;
            ScrollPanel.Mode = ScrollDirection.Horizontal;
            ScrollPanel.Limit = ScrollLimitType.Elastic;
            ScrollPanel.PropagateTouchPassThrough = false;
            ScrollPanel.PropagateTouch = true;
            // The panel and snapping stay disabled until InitializeGrid has finished its layout.
            ScrollPanel.enabled = false;
            ViewBounds = ScrollPanel.View.GetComponent<ProceduralBounds>();

            ScrollSnap = this.GetOrAddComponent<ScrollSnap>();
            ScrollSnap.AutoSnap = false;
            ScrollSnap.SnapOnDrag = false;
            ScrollSnap.enabled = false;


            cameraWidth = GameObject.Find("GameCamera").GetComponent<tk2dCamera>().ScreenExtents.width;
            cameraWidthHalf = cameraWidth * 0.5f;
            GameController.RegisterUpdateCallback(this, true);
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        protected override void OnDie()
        {
            // The handler is detached before the cells are destroyed so that no scroll event
            // reaches a cleared container.
            ScrollPanel.OnPositionChanged -= OnScrolled;
            ScrollPanel.enabled = false;

            Clear();
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        public void Clear()
        {
            // DestroyImmediate removes each cell at once, in the same frame, before the lists are
            // emptied.
            for (int i = Cells.Count - 1; i >= 0; --i)
                GameObject.DestroyImmediate(Cells[i]);

            Cells.Clear();
            CellsInitial.Clear();
            indexCache.Clear();
            Rows        = 0;
            Columns     = 0;
            Scale       = 1f;
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        private void SpawnCells(int cellsToSpawn)
        {
            // Centres the content on the view before the new cells are parented to it.
            ScrollPanel.Content.transform.position = ScrollPanel.View.GetMaxBounds(null).center;

            for (int i = 0; i < cellsToSpawn; ++i)
            {
                GameObject cell     = GameObject.Instantiate(CellContent);
                cell.transform.parent = ScrollPanel.Content;
                cell.transform.localScale = new Vector2(Scale, Scale);
                // Cells start inactive; InitializeGrid activates all of them before the layout
                // pass.
                cell.SetActive(false);

                Cells.Add(cell);
            }
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        public void BuildGrid(int numCells, int rows = 2, float scale = 1f, Action<bool> onFinished = null)
        {
            // Clearing first means that even a rejected call leaves the container empty.
            Clear();

            // Without rows, cells, a template or an init callback nothing is built, and onFinished
            // receives false.
            if (rows <= 0 || numCells <= 0 || CellContent == null || OnCellInit == null)
            {
                if (onFinished != null)
                    onFinished(false);

                return;
            }

            ScrollPanel.enabled = false;
            IsBuilding          = true;

            CellCount   = numCells;
            Scale       = scale;
            Rows        = rows;
            // Columns are rounded up, so 7 cells in 2 rows give 4 columns, the last holding a
            // single cell.
            Columns     = Mathf.CeilToInt((float) CellCount / (float) rows);

            System.Array.Resize(ref positionCache, CellCount);

            ResetCellSize();
            SpawnCells(CellCount);

            // onFinished(true) runs only after the asynchronous layout callback has completed
            // initialisation.
            InitializeGrid(()=>
            {
                if (onFinished != null)
                    onFinished(true);
            });
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        public void ResetCellSize()
        {
            CellSize = new Vector2(-1, -1);
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        private void InitializeGrid(Action onFinished)
        {
            for (int i = 0; i < Cells.Count; ++i)
                Cells[i].SetActive(true);

            GridLayout grid     = ScrollPanel.Content.GetOrAddComponent<GridLayout>();
            grid.RowSpacing     = MarginH;
            grid.ColSpacing     = MarginV;
            grid.RowOrientation = GridLayout.Orientation.Vertical;
            grid.MaxCols        = Rows;

            // All the steps below wait for the layout, since slot positions are only valid after
            // it has placed the cells.
            grid.Layout(()=>
            {
                for (int c = 0; c < Columns; ++c)
                {
                    for (int r = 0; r < Rows; ++r)
                    {
                        // With Rows 2 and Columns 4, c=3 and r=1 give 1+3*2=7; for 7 cells that
                        // index is past the end and the range check skips it.
                        int rotationIndex   = RowMajorOrder ? (c + r * Columns) : (r + c * Rows);

                        if (rotationIndex >= 0 && rotationIndex < Cells.Count)
                        {
                            GameObject cell                 = Cells[rotationIndex];
                            Vector3 position                = cell.transform.localPosition;
                            cell.SetActive(true);
                            cell.name                       = string.Format("Cell_i{0}_c{1}_r{2}", rotationIndex, c, r);

                            // Only the first cell handled is measured, because both components are
                            // negative only until CellSize is assigned.
                            if (CellSize.x < 0)
                                if (CellSize.y < 0)
                                    CellSize                = new Vector2(cell.GetComponent<Renderer>().bounds.size.x, cell.GetComponent<Renderer>().bounds.size.y);

                            // The position after layout becomes the fixed slot for this index.
                            positionCache[rotationIndex]    = position;
                            indexCache.Add(cell, rotationIndex);


                            // Randomize rotation
                            float rotation = UnityEngine.Random.Range(Mathf.Min(RotationMin, 0), Mathf.Max(0, RotationMax));
                            cell.transform.localRotation    = Quaternion.Euler(new Vector3(0, 0, rotation));

                            // Hooks the cell's Node visibility callback so any change in
                            // visibility schedules a refresh.
                            cell.GetComponent<Node>()
                                .NullChain((Node obj) =>
                                {
                                    obj.OnPostVisilibity    = OnCellVisibilityChanged;
                                    return obj;
                                });

                            OnCellInit(Cells[rotationIndex], c, r, rotationIndex);
                        }
                    }
                }

                // Offset the sorting order of the whole container
                gameObject.IncSortingOrderRecursively(SortingOrderOffet);

                // Extents are computed here because CellSize has only just been measured.
                ComputeExtents(Rows, Columns);
                CellsInitial.AddRange(Cells);

                SortIndex   = 0;
                SortLength  = Cells.Count;
                RefreshCells();

                // Snapping is initialised after the extents and cells are in place, just before
                // the panel is enabled.
                ScrollSnap.Initialize();

                IsBuilding  = false;
                if (OnInitFinished != null)
                    OnInitFinished();
                ScrollPanel.enabled = true;

                onFinished();
            });
        }


        //-------------------------------------------------------------------------
        private void PerformSortCells()
        {
            // Runs only once the delay has passed and both ends of the sort range are valid
            // indices; if not, SortPending stays set and the check repeats on every late update.
            if (nextSort < Time.time && Cells != null && Cells.InRange(SortIndex) && Cells.InRange(SortIndex + SortLength - 1))
            {
                Cells.Sort(SortIndex, SortLength, sorter);

                // Each cell takes the slot position and cache index that match its new place in
                // the list.
                for (int i = 0; i < CellCount; ++i)
                {
                    indexCache[Cells[i]]        = i;
                    Cells[i].transform.localPosition   = positionCache[i];
                }

                RefreshCells();
                SortPending = false;
            }
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        public void SortCells()
        {
            // Repeated calls while a sort is pending do not push the deadline back; the sort runs
            // at the earliest two seconds after the first request.
            if (!SortPending)
            {
                SortPending = true;
                nextSort    = Time.time + 2.0f;
            }
        }

        public void ResetOrder()
        {
            // Does nothing before a build has taken its snapshot.
            if (CellsInitial.Count > 0)
            {
                Cells.Clear();

                Cells.AddRange(CellsInitial);

                for (int i = 0; i < CellCount; ++i)
                {
                    indexCache[Cells[i]] = i;
                    Cells[i].transform.localPosition = positionCache[i];
                }

                RefreshCells();
            }
        }

        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        public void RefreshCells()
        {
            // Only flags the work, so several requests within one frame lead to a single pass in
            // OnLateUpdate.
            RefreshVisibilityPending = true;
        }
        
        private bool IsCellVisible(int idx)
        {
            return idx >= 0 && idx < Cells.Count && Cells[idx].IsVisible();
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        private void OnCellVisibilityChanged(Node node, bool visible)
        {
            RefreshCells();
        }
        
        public void RefreshVisibility()
        {        
            // Checks the first SortLength cells, which after a build is the whole list.
            for (int i = 0, c = SortLength; i < c; ++i) 
                ComputeCellVisibility(i);

            RefreshVisibilityPending = false;
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        private void ComputeCellVisibility(GameObject obj)
        {
            // A cell counts as visible while its world x lies within half the camera width plus
            // one cell width: with width 20 and CellSize.x 3, that means |x| <= 13.
            bool visible    = Mathf.Abs(obj.transform.position.x) <= cameraWidthHalf + CellSize.x;
            
            // When hidden cells are deactivated, a cell whose active state already matches is left
            // untouched.
            if (DeactivateOnHidden && visible == obj.IsActive())
                return;

            if (DeactivateOnHidden)
                obj.SetActive(visible);
            else
            {
                // Otherwise the cell itself stays active and only its child named MainPanel is
                // toggled.
                Transform mainPanel = obj.transform.FindChild("MainPanel");
                if (mainPanel != null)
                    mainPanel.SetActive(visible);
            }
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        private void ComputeCellVisibility(int idx)
        {
            if (idx >= 0 && idx < Cells.Count)
                ComputeCellVisibility(Cells[idx]);
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            // A sort waits until the panel is neither moving nor being dragged, so cells are not
            // rearranged under the finger; it runs before the visibility pass because it schedules
            // one itself.
            if (!ScrollPanel.IsMoving && !ScrollPanel.IsDragging && SortPending)
                PerformSortCells();

            if (RefreshVisibilityPending)
                RefreshVisibility();
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        protected override void OnActiveChanged(bool bEnable)
        {
            base.OnActiveChanged(bEnable);

            // Reactivation schedules a refresh, since scrolling may have taken place while the
            // container was inactive.
            if (bEnable)
                RefreshCells();
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        public void ComputeExtents(int numRows, int numCols)
        {
            Rows    = numRows;
            Columns = numCols;

            // With 2 rows, CellSize.y 100 and MarginV 10: 2*(100+5)-5 = 205.
            Height  = ((numRows * (CellSize.y + (MarginV * 0.5f))) - (MarginV * 0.5f));
            Width   = ((numCols * (CellSize.x + (MarginH * 0.5f))) - (MarginH * 0.5f));
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        private bool OnContainsPoint(Vector2 point)
        {
            // An empty container never reports containing a point.
            return Cells.Count > 0 && this.GetMaxBounds(null).Contains2D(point);
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        private void OnScrolled(ScrollRegion region, Vector2 scrollPosition)
        {
            RefreshCells();
        }


        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        public void ScrollTo(int cell)
        {
            if (Rows > 0)
                ScrollPanel.MoveTo(Columns > 1 ? Mathf.FloorToInt((float) cell / (float) Rows) / (((float) Columns - 1)) : 0f, Axis2D.X);
        }
        public void MoveRight(int despl = 1, bool anim = true) { }

        public void MoveLeft(int despl = 1, bool anim = true) { }

        //-------------------------------------------------------------------------
        //-------------------------------------------------------------------------
        private class CellSorter : IComparer<GameObject>
        {
            public RowContainer Owner;
            public int Compare(GameObject a, GameObject b)
            {
                // With no SortMethod every pair compares as equal.
                if (Owner != null && Owner.SortMethod != null)
                    return Owner.SortMethod(a, b);
                else
                    return 0;
            }
        }
    }
}
