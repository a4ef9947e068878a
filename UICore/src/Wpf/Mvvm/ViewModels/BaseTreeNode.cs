/*
 * Abstract base for tree-view node models, holding display state for the caption, icon, trailing
 * icon and trailing text, plus Children for nesting. Every search and traversal helper walks
 * Children recursively but stops at any node whose IsLeaf is true, even if that node has children.
 * None of these helpers looks at the node it is called on. Context-menu content comes from the
 * overridable GetCommands and is rebuilt on each read of MenuCommands. Subclasses decide leaf
 * status and implement ChangeLan.
 */
using Common;
using MaterialDesignThemes.Wpf;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm.ViewModels;

namespace UICore.Wpf.Mvvm.ViewModels
{
    public abstract class BaseTreeNode : BaseViewModel
    {
        /// <summary>
        /// 子节点的集合
        /// </summary>
        public ObservableCollection<BaseTreeNode> Children { get; set; } = new ObservableCollection<BaseTreeNode>();
        /// <summary>
        /// 节点在集合中的唯一标识
        /// </summary>
        public string NodeId { get; set; }
        /// <summary>
        /// 标记当前节点是否是一个叶子节点，即可编辑的节点
        /// </summary>
        public abstract bool IsLeaf { get; }
        private string caption;
        /// <summary>
        /// 当前节点的标题
        /// </summary>
        public string Caption
        {
            get { return caption; }
            set { SetProperty(ref caption, value); }
        }
        /// <summary>
        /// 当前节点的图标路径
        /// </summary>
        public object Icon { get; set; }

        /// <summary>
        /// Both the icon and trailing icon colors start as gray.
        /// </summary>
        private Color color = Colors.Gray;
        public Color IconColor
        {
            get
            {
                return color;
            }
            set
            {
                SetProperty(ref color,value);
            }
        }
        /// <summary>
        /// Every node starts with this same path as its icon until IconData is replaced.
        /// IconVisibility defaults to Collapsed, so the icon stays hidden unless made visible.
        /// </summary>
        private Geometry iconData = Geometry.Parse("M2.7869985,20.057003L3.9010007,21.171001 2.7869985,22.285 1.6739997,21.171001z M4.4449997,18.399998L5.5589981,19.514004 4.4449997,20.628002 3.3310013,19.514004z M1.1139984,18.383999L2.2280006,19.497997 1.1139984,20.612003 0,19.497997z M8.8899994,18.223003L32.000999,18.223003 32.000999,20.787998 8.8899994,20.787998z M2.7710001,16.727001L3.8859975,17.84 2.7710001,18.953998 1.6580007,17.84z M2.7869985,11.604999L3.9010007,12.718998 2.7869985,13.832004 1.6739997,12.718998z M4.4449997,9.9480018L5.5589981,11.062 4.4449997,12.174999 3.3310013,11.062z M1.1139984,9.9309997L2.2280006,11.045002 1.1139984,12.159 0,11.045002z M8.8899994,9.7709998L32.000999,9.7709998 32.000999,12.336002 8.8899994,12.336002z M2.7710001,8.274002L3.8859975,9.3880004 2.7710001,10.502003 1.6580007,9.3880004z M2.7869985,3.3310014L3.9010007,4.4449996 2.7869985,5.5580024 1.6739997,4.4449996z M4.4449997,1.6739996L5.5589981,2.7880019 4.4449997,3.9010006 3.3310013,2.7880019z M1.1139984,1.6570013L2.2280006,2.7709996 1.1139984,3.8850018 0,2.7709996z M8.8899994,1.4960022L31.948997,1.4960022 31.948997,4.0629996 8.8899994,4.0629996z M2.7710001,0L3.8859975,1.1140023 2.7710001,2.2280006 1.6580007,1.1140023z");
        public Geometry IconData
        {
            get { return iconData; }
            set { SetProperty(ref iconData, value); }
        }

        private Visibility iconVisibility = Visibility.Collapsed;
        public Visibility IconVisibility
        {
            get { return iconVisibility; }
            set { SetProperty(ref iconVisibility, value); }
        }

        private Color tailColor = Colors.Gray;
        public Color TailIconColor
        {
            get
            {
                return tailColor;
            }
            set
            {
                SetProperty(ref tailColor, value);
            }
        }

        /// <summary>
        /// The trailing icon starts empty and, like the trailing text, collapsed; both must be set
        /// before they appear.
        /// </summary>
        private Geometry tailIconData = Geometry.Empty;
        public Geometry TailIconData
        {
            get { return tailIconData; }
            set { SetProperty(ref tailIconData, value); }
        }

        private Visibility tailIconVisibility = Visibility.Collapsed;
        public Visibility TailIconVisibility
        {
            get { return tailIconVisibility; }
            set { SetProperty(ref tailIconVisibility, value); }
        }

        private string tailText;
        public string TailText
        {
            get { return tailText; }
            set { SetProperty(ref tailText, value); }
        }

        private Visibility tailTextVisibility = Visibility.Collapsed;
        public Visibility TailTextVisibility
        {
            get { return tailTextVisibility; }
            set { SetProperty(ref tailTextVisibility, value); }
        }

        /// <summary>
        /// 临时存储一个数据结构体在此节点上方便查找
        /// </summary>
        public object Tag { get; set; }

        private bool isSelected;
        /// <summary>
        /// 指示当前节点是否处于选中状态
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                SetProperty(ref isSelected, value);
            }
        }
        private bool isExpanded;
        /// <summary>
        /// 指示当前节点是否处于展开状态
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                SetProperty(ref isExpanded, value);
            }
        }

        /// <summary>
        /// 往子节点列表中添加一个数据节点，并保持。节点构建
        /// </summary>
        /// <param name="childBuilder"></param>
        /// <returns>保持。节点构建结果</returns>
        public BaseTreeNode AddChild(Func<BaseTreeNode, BaseTreeNode> childBuilder)
        {
            // The builder receives this node, so it can use the parent while constructing the
            // child. Whatever it returns is appended as is and also returned to the caller.
            BaseTreeNode newChild = childBuilder(this);

            Children.Add(newChild);

            return newChild;
        }

        /// <summary>
        /// 从当前层级节点中查找node并返回true或者返回false
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool FindChildrenByNodeId(string nodeId, out BaseTreeNode node)
        {
            node = null;

            // A leaf reports no match without looking at Children.
            if (IsLeaf) { return false; }

            // Scans direct children only and returns the first whose NodeId equals nodeId by
            // ordinal string comparison. A null nodeId matches a child whose NodeId is null.
            foreach (var item in Children)
            {
                if (item.NodeId == nodeId)
                {
                    node = item; return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 递归查找节点id
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public BaseTreeNode FindByNodeId(string nodeId)
        {
            // Searches depth-first in pre-order, testing each child before its subtree. For root →
            // A(B, C), D, searching "C" tests A, then B and C inside A, and returns C without
            // reaching D. With duplicate NodeIds, the first one found in this order wins.
            if (IsLeaf) { return null; }

            foreach (var item in Children)
            {
                if (item.NodeId == nodeId)
                {
                    return item;
                }
                else
                {
                    if (!item.IsLeaf)
                    {
                        var findItem = item.FindByNodeId(nodeId);
                        if (findItem != null)
                        {
                            return findItem;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 对此上下文中的每个项执行指定的操作
        /// </summary>
        /// <param name="action"></param>
        public void Every(Action<BaseTreeNode> action)
        {
            // Visits descendants in pre-order, not this node itself. Leaf children get the action,
            // but their own Children are skipped. The action must not add to or remove from a
            // Children collection being iterated, since ObservableCollection enumeration then
            // throws.
            if (IsLeaf) { return; }

            foreach (var item in Children)
            {
                action.Invoke(item);

                if (!item.IsLeaf)
                {
                    item.Every(action);
                }
            }
        }

        /// <summary>
        /// 统计当前子节点数
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            // Counts descendants, not this node. For root → A(B, C), D the result is 4: A, B, C
            // and D, since A adds 1 plus its own count of 2.
            if (IsLeaf) { return 0; }

            int count = 0;

            foreach (var item in Children)
            {
                count++;
                if (!item.IsLeaf)
                {
                    count += item.Count();
                }
            }

            return count;
        }

        protected BaseTreeNode()
        {

        }

        public abstract void ChangeLan();

        /// <summary>
        /// The base supplies an empty read-only list; subclasses override this to provide menu
        /// entries.
        /// </summary>
        protected virtual ReadOnlyObservableCollection<FrameworkElement> GetCommands()
        {
            var collects = new ObservableCollection<FrameworkElement>();

            return new ReadOnlyObservableCollection<FrameworkElement>(collects);
        }

        /// <summary>
        /// 当前节点支持的菜单命令集合，客户端树形菜单将显示该命令集
        /// </summary>
        public ReadOnlyObservableCollection<FrameworkElement> MenuCommands
        {
            get
            {
                // A new collection is built on every get, so bindings and CommandsIsEmpty each
                // receive a separate instance.
                return GetCommands();
            }
        }

        /// <summary>
        /// 菜单集合是否是空的
        /// </summary>
        public bool CommandsIsEmpty
        {
            // Builds the commands again just to count them; with the base implementation this is
            // always true.
            get { return MenuCommands.Count == 0; }
        }
    }
}
