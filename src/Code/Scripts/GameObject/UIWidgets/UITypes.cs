/*
 * Shared UI constants, enums and contracts for a data-binding scheme in which providers hold data
 * and notify registered bindings. DataBindingLink keeps the binding list and calls Updated on each
 * binding when NotifyChanged runs. DataProvider adds a parent link and a dirty flag.
 * ListDataProvider<T> holds child providers, sets itself as the parent of items added through its
 * Add and Insert methods, clears the parent on removal, and marks itself dirty on each add,
 * insert, removal or sort. Dirtiness is gathered upward only when queried: a list reports dirty
 * while its own flag or any item's flag is set, and nothing here clears flags or calls
 * NotifyChanged on its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio.UI
{
    public static partial class UITypes
    {
        public const int INPUT_ORDER_DEFAULT = 0;
        /// <summary>
        /// Set 1000 below int.MaxValue so that SPECIAL plus small offsets, as the update orders
        /// below use, cannot overflow.
        /// </summary>
        public const int INPUT_ORDER_SPECIAL = int.MaxValue - 1000;
        public const int INPUT_ORDER_TOASTMANAGER = INPUT_ORDER_SPECIAL;

        public const int UPDATE_ORDER_DEFAULT = 0;
        public const int UPDATE_ORDER_SPECIAL = int.MaxValue - 1000;
        /// <summary>
        /// Scene, game client and admin menu get consecutive values (SPECIAL, SPECIAL + 1, SPECIAL
        /// + 2), fixing their order relative to each other, all far from the default order of 0.
        /// </summary>
        public const int UPDATE_ORDER_SCENE = UPDATE_ORDER_SPECIAL;
        public const int UPDATE_ORDER_GAMECLIENT = UPDATE_ORDER_SPECIAL + 1;
        public const int UPDATE_ORDER_ADMINMENU = UPDATE_ORDER_SPECIAL + 2;

        public enum Axis2D
        {
            X,
            Y
        }

        public enum ScrollDirection
        {
            Vertical,
            Horizontal,
            Free
        }

        public enum ScrollLimitType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        public enum VisibilityRangeType
        {
            Visible,
            Near,
            Invisible
        }

        public class InputData
        {
            public Vector3 WorldPos;
            public Vector2 TouchPos;
            public bool IsHeld;
            public bool IsDown;
            public bool IsUp;
            public Touch touch;
        }

        public interface IDataBinding
        {
            void Updated();
            IDataBinding SetData(IDataProvider provider);
        }

        public interface IDataProvider
        {
            object GetData();
            void Register(IDataBinding binding);
            void Unregister(IDataBinding binding);
            void ClearBindings();
            void SetDirty(bool dirty);
            bool IsDirty();
            void SetParent(IDataProvider parent);
            IDataProvider GetParent();
        }

        public interface IInputHandler
        {
            List<IInputHandler> GetInputWidgetList();
            bool HandleChildrenInput(InputData inputData);
            bool HandleInput(InputData inputData);
            int GetInputOrder();
        }

        public interface IListDataProvider
        {
            int Count();
            IDataProvider Get(int index);
            /// <summary>
            /// The optional range is a pair of ints; ListDataProvider ignores it and returns every
            /// item.
            /// </summary>
            List<IDataProvider> GetData(Pair<int, int> range = null);
            void Register(IDataBinding binding);
            void Unregister(IDataBinding binding);
            void ClearBindings();
        }

        public interface IListElementView
        {
            void OnVisibilityUpdated(VisibilityRangeType visibility);
        }

        public interface IToggleable
        {
            void Toggle(bool on);
        }

        public interface IUpdateHandler
        {
            void HandleUpdate();
            void HandleLateUpdate();
            int GetUpdateOrder();
            bool CanUpdate();
        }

        /// <summary>
        /// Holds the bindings that a provider notifies; Register and Unregister change only this
        /// list.
        /// </summary>
        public class DataBindingLink
        {
            private List<IDataBinding> bindings = new List<IDataBinding>();

            public void Register(IDataBinding binding)
            {
                bindings.AddUnique(binding);
            }

            public void Unregister(IDataBinding binding)
            {
                bindings.Remove(binding);
            }

            public void ClearBindings()
            {
                bindings.Clear();
            }

            /// <summary>
            /// Calls Updated on each registered binding and skips null entries. A binding must not
            /// register or unregister from inside Updated, because changing a List&lt;T&gt; during
            /// foreach throws InvalidOperationException.
            /// </summary>
            public void NotifyChanged()
            {
                foreach (var binding in bindings)
                {
                    if (binding != null)
                    {
                        binding.Updated();
                    }
                }
            }
        }

        /// <summary>
        /// GetData returns the provider itself, so bindings read fields off the concrete subclass.
        /// Parent is a stored back-reference that ListDataProvider sets on add and clears on
        /// removal.
        /// </summary>
        public abstract class DataProvider : DataBindingLink, IDataProvider
        {
            /// <summary>
            /// Holds only this provider's own flag; ListDataProvider widens IsDirty to include its
            /// children.
            /// </summary>
            private bool isDirty;

            public IDataProvider Parent { get; private set; }

            public virtual void SetParent(IDataProvider parent)
            {
                Parent = parent;
            }

            public virtual IDataProvider GetParent()
            {
                return Parent;
            }

            public virtual object GetData()
            {
                return this;
            }

            public virtual void SetDirty(bool dirty)
            {
                isDirty = dirty;
            }

            public virtual bool IsDirty()
            {
                return isDirty;
            }
        }

        public abstract class ListDataProvider<T> : DataProvider, IListDataProvider where T : IDataProvider
        {
            private List<T> data;

            public ListDataProvider(int capacity = 0)
            {
                data = new List<T>(capacity);
            }

            /// <summary>
            /// Adopts the given list itself rather than a copy, so later changes made directly to
            /// that list show up here without marking dirty or setting parents.
            /// </summary>
            public ListDataProvider(List<T> dataList)
            {
                data = dataList;
            }

            /// <summary>
            /// Replacing an element here neither sets the new item's parent nor marks the list
            /// dirty, unlike Add and Insert.
            /// </summary>
            public T this[int i]
            {
                get { return data[i]; }
                set { data[i] = value; }
            }

            public void Add(T item)
            {
                data.Add(item);
                item.SetParent(this);
                SetDirty(true);
            }

            public void AddRange(IEnumerable<T> items)
            {
                data.AddRange(items);

                foreach (var item in items)
                {
                    item.SetParent(this);
                }

                SetDirty(true);
            }

            /// <summary>
            /// Accepts 0 through Count inclusive, where Count appends; any other index returns
            /// false instead of throwing. Example: with 3 items, index 3 appends and index 4
            /// returns false.
            /// </summary>
            public bool Insert(int index, T item)
            {
                if (index >= 0 && index <= data.Count)
                {
                    data.Insert(index, item);
                    item.SetParent(this);
                    SetDirty(true);
                    return true;
                }

                return false;
            }

            public bool InsertRange(int index, IEnumerable<T> items)
            {
                if (index >= 0 && index <= data.Count)
                {
                    data.InsertRange(index, items);

                    foreach (var item in items)
                    {
                        item.SetParent(this);
                    }

                    SetDirty(true);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Only the first equal occurrence is removed; when the item is not found this returns
            /// false and leaves the flag unchanged.
            /// </summary>
            public bool Remove(T item)
            {
                if (data.Remove(item))
                {
                    SetDirty(true);
                    item.SetParent(null);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Reads the item before removing it so its parent can be cleared afterwards.
            /// </summary>
            public bool RemoveAt(int index)
            {
                if (data.InRange(index))
                {
                    var item = data[index];
                    data.RemoveAt(index);
                    item.SetParent(null);
                    SetDirty(true);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// With no predicate, every item is unparented, the list is emptied and it is marked
            /// dirty. With a predicate, matched items are unparented inside the RemoveAll callback
            /// as they are selected. Returns false, without marking dirty, when the list is empty
            /// or nothing matched.
            /// </summary>
            public bool RemoveAll(Predicate<T> match = null)
            {
                if (data.Count > 0)
                {
                    if (match == null)
                    {
                        foreach (var item in data)
                        {
                            item.SetParent(null);
                        }

                        data.Clear();
                        SetDirty(true);
                        return true;
                    }

                    if (data.RemoveAll(item =>
                    {
                        if (match(item))
                        {
                            item.SetParent(null);
                            return true;
                        }

                        return false;
                    }) > 0)
                    {
                        SetDirty(true);
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Same as RemoveAll with no predicate, so clearing an empty list returns false.
            /// </summary>
            public bool Clear()
            {
                return RemoveAll();
            }

            public void Sort(IComparer<T> comp)
            {
                data.Sort(comp);
                SetDirty(true);
            }

            /// <summary>
            /// Sorts only count items starting at index; List&lt;T&gt;.Sort throws if that span
            /// runs past the end.
            /// </summary>
            public void Sort(int index, int count, IComparer<T> comp)
            {
                data.Sort(index, count, comp);
                SetDirty(true);
            }

            /// <summary>
            /// Returns the live backing list whatever range is passed, so callers that modify it
            /// bypass parenting and the dirty flag.
            /// </summary>
            public virtual List<T> GetListData(Pair<int, int> range)
            {
                return data;
            }

            /// <summary>
            /// True if this list's own flag or any item's flag is set, rechecked on each call;
            /// SetDirty(false) clears only the list's own flag. Example: after Add the list is
            /// dirty, and after SetDirty(false) it stays clean only while every item reports clean.
            /// </summary>
            public override bool IsDirty()
            {
                if (base.IsDirty())
                {
                    return true;
                }

                foreach (var item in data)
                {
                    if (item.IsDirty())
                    {
                        return true;
                    }
                }

                return false;
            }

            public int Count()
            {
                return data == null ? 0 : data.Count;
            }

            /// <summary>
            /// Goes through the indexer, so an index outside 0..Count-1 throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            public virtual IDataProvider Get(int index)
            {
                return this[index];
            }

            /// <summary>
            /// Ignores range and builds a new list of all items cast to IDataProvider, so changes
            /// to the result do not touch the backing list. Returns null when there is no backing
            /// list.
            /// </summary>
            public virtual List<IDataProvider> GetData(Pair<int, int> range)
            {
                return data == null ? null : data.ConvertAll(item => (IDataProvider)item);
            }
        }
    }
}
