/*
 * Builds a WPF-bindable tree of projects and their nested groups from a GetAllProjectsResult.
 * FromApi makes an unnamed root node with one child per project, and the private overload converts
 * each project's group hierarchy without recursion by using an explicit stack. Every setter raises
 * PropertyChanged, even when the value is unchanged, and each node's own handler sets the static
 * treeFocus flag whenever IsExpanded changes.
 */
using Common.Models.APIResult;
using Common.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace UICore.ViewModels
{
    public class AddDeviceTreeNode : INotifyPropertyChanged
    {
        long id;
        string name;
        bool isExpanded;

        /// <summary>
        /// Static, so every node in every tree shares it; an IsExpanded change on any node sets it
        /// to true.
        /// </summary>
        public static bool treeFocus = false;
        public AddDeviceTreeNode()
        {
            Children = new ObservableCollection<AddDeviceTreeNode>();


            isExpanded = false;
            PropertyChanged += PropertyChangedHandler;
        }

        void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsExpanded"))
            {
                treeFocus = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public long Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }


        public ObservableCollection<AddDeviceTreeNode> Children { get; set; }


        /// <summary>
        /// The returned root has no Id or Name of its own. For example, two projects with three
        /// groups each give a root with two project children, and each project child holds three
        /// group subtrees.
        /// </summary>
        public static AddDeviceTreeNode FromApi(GetAllProjectsResult api)
        {

            var node = new AddDeviceTreeNode();
            api.List.ForEach2(i =>
            {
                var _node = new AddDeviceTreeNode() { Id = i.Id, Name = i.ProjectName };

                i.GroupList.ForEach(i =>
                {
                    _node.AddChild(p => FromApi(i, p));
                }).Count();

                node.AddChild(p => _node);
            }).Count();

            return node;
        }

        static AddDeviceTreeNode FromApi(Group g, AddDeviceTreeNode parent)
        {
            if (g is null)
            {
                throw new System.ArgumentNullException(nameof(g));
            }

            // Each entry pairs a group with the node already created for it. A popped group
            // appends empty child nodes in source order and pushes them, and each child gets its
            // Id and Name when it is popped later, so sibling order in the tree matches the source
            // even though the stack is processed in reverse.
            var stack = new Stack<(Group, AddDeviceTreeNode)>();
            var root = new AddDeviceTreeNode();

            stack.Push((g, root));

            while (stack.Any())
            {
                var (c, node) = stack.Pop();

                if (c.Childrens.Any())
                {
                    c.Childrens.ForEach(i =>
                    {
                        var n = node.AddChild(p => new AddDeviceTreeNode());
                        stack.Push((i, n));
                    }).Count();
                }

                node.Id = c.Id;
                node.Name = c.ProjectName;

            }

            return root;
        }

        /// <summary>
        /// The builder receives this node as its argument. Its result is appended to Children and
        /// returned, so callers can keep filling the new child.
        /// </summary>
        public AddDeviceTreeNode AddChild(System.Func<AddDeviceTreeNode, AddDeviceTreeNode> childBuilder)
        {
            var child = childBuilder(this);
            Children.Add(child);
            return child;
        }
    }
}
