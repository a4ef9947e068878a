/*
 * Builds and drives a device-selection tree for CloudAddGroupViewModel. FromApi makes a root with
 * no owner and adds one project node per project in the API result. Under each project it adds a
 * group node, with nested subgroups, for each entry in that project's group list, and under every
 * project or group it adds a device node for each device whose GroupId equals that node's Id. Each
 * node's Action is 0 or 1 and is restored from vm.AddedGroupsIds at build time. Add on a project
 * or group then copies its devices into vm.SelectedDevices or removes them by serial number,
 * keeping AddedGroupsIds and descendant Action values in step, while Click on a device adds that
 * one device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common.Models.APIResult;
using Common.Utils;
using UICore.Wpf;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm.Models;
using UICore.Wpf.Mvvm.ViewModels;

namespace UICore.ViewModels
{
    public class AllDeviceBaseTreeNode: BaseTreeNode
    {
        /// <summary>
        /// Parent node given at construction, or null for the root built by FromApi; it is read
        /// only by PropertyChangedHandler to pass expansion upward.
        /// </summary>
        private readonly BaseTreeNode owner;
        public AllDeviceBaseTreeNode(BaseTreeNode owner)
        {
            this.owner = owner;
            // Default type; each subclass overwrites it in its own constructor, which runs after
            // this one.
            this.NodeType = AllDeviceBaseTreeNodeType.Project;
            // Subscribing here means every node, subclasses included, forwards its own expansion
            // to its owner.
            this.PropertyChanged += PropertyChangedHandler;
        }
        public AllDeviceBaseTreeNodeType NodeType { get; set; }
        /// <summary>
        /// 是否是叶子节点
        /// </summary>
        public override bool IsLeaf => !(AllDeviceBaseTreeNodeType.Project | AllDeviceBaseTreeNodeType.Group).HasFlag(this.NodeType);

        public System.Windows.Input.ICommand ClickCommand
        {
            // Each read builds a new command around the virtual Click, so a subclass override is
            // what runs.
            get { return new AnotherCommandImplementation(Click); }
        }

        public System.Windows.Input.ICommand AddCommand
        {
            // The command parameter reaches Add as obj; the overrides act only when it is a
            // CloudAddGroupViewModel.
            get { return new AnotherCommandImplementation(Add); }
        }

        public override void ChangeLan()
        {
            ;
        }

        /// <summary>
        /// 这也许需要子类实现
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void Click(object obj)
        {
            ;
        }

        /// <summary>
        /// 这也许需要子类实现
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void Add(object obj)
        {
            ;
        }

        /// <summary>
        /// 通过API结果转换
        /// </summary>
        /// <param name="api"></param>
        /// <returns></returns>
        public static AllDeviceBaseTreeNode FromApi(GetAllProjectsResult api, GetAllDeviceList devices, CloudAddGroupViewModel vm)
        {
            // The root has no owner, so upward expansion stops here; its children are the project
            // nodes.
            AllDeviceBaseTreeNode result = new AllDeviceBaseTreeNode(null);
            // AddChild is given a factory that receives the parent node; each project node is
            // built with that parent as owner, then its groups are added with the project node
            // (p2) as their owner. Each ForEach2/ForEach result is passed through Count(), which
            // enumerates it.
            api.List.ForEach2(i => result.AddChild(p =>
            {
                AllDeviceBaseTreeNode _node = CreateSonNode(i, p, devices, vm);
                i.GroupList.ForEach(g => _node.AddChild(p2 => CreateSonNode(g, p2, devices, vm))).Count();
                return _node;
            })).Count();
            return result;
        }

        /// <summary>
        /// 创建孙子节点
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private static AllDeviceBaseTreeNode CreateSonNode(Project p, BaseTreeNode parent, GetAllDeviceList devices, CloudAddGroupViewModel vm)
        {
            if (p == null)
            {
                throw new ArgumentNullException(nameof(p));
            }
            // Work stack of (project, node) pairs; only the starting pair is pushed, so the loop
            // body runs once for the given project.
            Stack<(Project project, AllDeviceBaseTreeNodeProject bt)> st = new Stack<(Project, AllDeviceBaseTreeNodeProject)>();
            AllDeviceBaseTreeNodeProject _node = new AllDeviceBaseTreeNodeProject(parent);
            st.Push((p, _node));
            while (st.Any())
            {
                (Project project, AllDeviceBaseTreeNodeProject bt) e = st.Pop();
                Project project = e.project;
                AllDeviceBaseTreeNodeProject _parent = e.bt;
                // Projects and groups share the g_ prefix and devices use d_, so NodeId separates
                // containers from devices but not projects from groups.
                _parent.NodeId = $"g_{project.Id}";
                _parent.Caption = project.ProjectName;
                _parent.TailIconData = Geometry.Parse("M13.999983,6.0000002L17.900011,6.0000002 17.900011,14.099999 25.999995,14.099999 25.999995,18 17.900011,18 17.900011,26.099999 13.999983,26.099999 13.999983,18 5.8999995,18 5.8999995,14.099999 13.999983,14.099999z M15.999985,3.0999984C8.9000019,3.0999987 3.1000091,8.9000017 3.1000091,16 3.1000091,23.099999 8.9000019,28.900002 15.999985,28.900002 23.100027,28.900002 28.900021,23.099999 28.900021,16 28.900021,8.9000017 23.100027,3.0999987 15.999985,3.0999984z M15.999985,0C24.800042,1.9073195E-07 32,7.1999971 32,16 32,24.800003 24.800042,32 15.999985,32 7.1999887,32 0,24.800003 0,16 0,7.1999971 7.1999887,1.9073195E-07 15.999985,0z");

                _parent.TailIconVisibility = Visibility.Visible;
                _parent.TailTextVisibility = Visibility.Visible;
                // Tag keeps the API object; Add casts it back to Project to read its Id.
                _parent.Tag = project;
                _parent.IsExpanded = false;
                // Restores the add/remove state: if AddedGroupsIds holds 7 and this project's Id
                // is 7, the node starts at 1. The Action setter also replaces the TailIconData
                // assigned above and fills TailText.
                _parent.Action = vm.AddedGroupsIds.Contains(project.Id) ? 1 : 0;
                // Devices are matched by GroupId against the project Id, and the Count() of the
                // ForEach result tells whether any matched; for example, two matches add two
                // device nodes and expand the project.
                if (devices.List.Where(i => i.GroupId == project.Id).ForEach(i =>
                {
                    // The device's owner is _parent itself; the factory argument m is not used.
                    _parent.AddChild(m => new AllDeviceBaseTreeNodeDevice(_parent)
                    {
                        Caption = i.Name + " (" + i.Sn + ")",
                        IsExpanded = false,
                        Tag = i,
                        NodeId = "d_" + i.Devid
                    });
                }).Count() > 0)
                {
                    // Setting IsExpanded to true reaches PropertyChangedHandler when the change is
                    // raised, which then opens the owner chain too.
                    _parent.IsExpanded = true;
                }
            }

            return _node;
        }

        /// <summary>
        /// 根据Group 创建 BaseTreeNode
        /// </summary>
        /// <param name="g"></param>
        /// <returns></returns>
        private static BaseTreeNode CreateSonNode(Group g, BaseTreeNode parent, GetAllDeviceList devices, CloudAddGroupViewModel vm)
        {
            if (g == null)
            {
                throw new ArgumentNullException(nameof(g));
            }

            // Depth-first walk over the group's Childrens using an explicit stack instead of
            // recursion, so deep nesting does not grow the call stack.
            Stack<(Group group, AllDeviceBaseTreeNodeGroup bt)> st = new Stack<(Group, AllDeviceBaseTreeNodeGroup)>();
            AllDeviceBaseTreeNodeGroup _node = new AllDeviceBaseTreeNodeGroup(parent);
            st.Push((g, _node));
            while (st.Any())
            {
                (Group group, AllDeviceBaseTreeNodeGroup bt) e = st.Pop();
                Group group = e.group;
                AllDeviceBaseTreeNodeGroup _parent = e.bt;
                // Child group nodes are attached before this group's device nodes are added
                // further down, and each child pair is pushed to be filled in on a later pass.
                if (group.Childrens.Any())
                {
                    group.Childrens.ForEach(i =>
                    {
                        AllDeviceBaseTreeNodeGroup _temp =
                            (AllDeviceBaseTreeNodeGroup)_parent.AddChild(p => new AllDeviceBaseTreeNodeGroup(p));
                        // The stack is LIFO, so the last child is filled in first, but tree order
                        // was already fixed when AddChild ran.
                        st.Push((i, _temp));
                    }).Count();
                }

                _parent.NodeId = $"g_{group.Id}";
                _parent.Caption = group.Title;
                _parent.TailIconData = Geometry.Parse("M13.999983,6.0000002L17.900011,6.0000002 17.900011,14.099999 25.999995,14.099999 25.999995,18 17.900011,18 17.900011,26.099999 13.999983,26.099999 13.999983,18 5.8999995,18 5.8999995,14.099999 13.999983,14.099999z M15.999985,3.0999984C8.9000019,3.0999987 3.1000091,8.9000017 3.1000091,16 3.1000091,23.099999 8.9000019,28.900002 15.999985,28.900002 23.100027,28.900002 28.900021,23.099999 28.900021,16 28.900021,8.9000017 23.100027,3.0999987 15.999985,3.0999984z M15.999985,0C24.800042,1.9073195E-07 32,7.1999971 32,16 32,24.800003 24.800042,32 15.999985,32 7.1999887,32 0,24.800003 0,16 0,7.1999971 7.1999887,1.9073195E-07 15.999985,0z");

                _parent.TailIconVisibility = Visibility.Visible;
                _parent.TailTextVisibility = Visibility.Visible;
                _parent.Tag = group;
                _parent.IsExpanded = false;
                // Same restore as for projects: an Id found in AddedGroupsIds gives state 1, with
                // the matching icon and text from the setter.
                _parent.Action = vm.AddedGroupsIds.Contains(group.Id) ? 1 : 0;
                // Devices whose GroupId equals this group's Id go directly under it; any match
                // expands the group and, through the handler, its ancestors.
                if (devices.List.Where(i => i.GroupId == group.Id).ForEach(i =>
                {
                    _parent.AddChild(p => new AllDeviceBaseTreeNodeDevice(_parent)
                    {
                        Caption = i.Name + " (" + i.Sn + ")",
                        IsExpanded = false,
                        Tag = i,
                        NodeId = "d_" + i.Devid
                    });
                }).Count() > 0)
                {
                    _parent.IsExpanded = true;
                }
            }

            return _node;
        }

        private void PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change that opens the node is forwarded; collapsing leaves the owner as it
            // is. When the owner is also an AllDeviceBaseTreeNode, its handler forwards again,
            // climbing until the root's null owner.
            if (e.PropertyName.Equals(nameof(IsExpanded)) && this.IsExpanded && owner != null)
            {
                owner.IsExpanded = this.IsExpanded;
            }
        }
    }

    /// <summary>
    /// 项目的节点
    /// </summary>
    public class AllDeviceBaseTreeNodeProject : AllDeviceBaseTreeNode
    {
        /// <summary>
        /// Backing value for Action; Add branches on this field instead of the property.
        /// </summary>
        private int action;

        public AllDeviceBaseTreeNodeProject(BaseTreeNode owner) : base(owner)
        {
            this.NodeType = AllDeviceBaseTreeNodeType.Project;
        }
        /// <summary>
        /// 0 表示添加；1 表示删除；
        /// </summary>
        public int Action
        {
            get { return action; }
            set
            {
                action = value;
                // Values other than 0 and 1 are stored but leave icon and text unchanged.
                switch (value)
                {
                    case 0:
                        this.TailIconData = Geometry.Parse("M13.999983,6.0000002L17.900011,6.0000002 17.900011,14.099999 25.999995,14.099999 25.999995,18 17.900011,18 17.900011,26.099999 13.999983,26.099999 13.999983,18 5.8999995,18 5.8999995,14.099999 13.999983,14.099999z M15.999985,3.0999984C8.9000019,3.0999987 3.1000091,8.9000017 3.1000091,16 3.1000091,23.099999 8.9000019,28.900002 15.999985,28.900002 23.100027,28.900002 28.900021,23.099999 28.900021,16 28.900021,8.9000017 23.100027,3.0999987 15.999985,3.0999984z M15.999985,0C24.800042,1.9073195E-07 32,7.1999971 32,16 32,24.800003 24.800042,32 15.999985,32 7.1999887,32 0,24.800003 0,16 0,7.1999971 7.1999887,1.9073195E-07 15.999985,0z");
                        // The tail text is looked up from application resources by key; 0 pairs it
                        // with the add-whole-group key, 1 with the delete key.
                        this.TailText = Application.Current.FindResourceSafe<string>("Cloud_Add_Group_Add_Whole_Group");
                        break;
                    case 1:
                        this.TailIconData = Geometry.Parse("M5.8999939,14.099991L26,14.099991 26,18 5.8999939,18z M16,3.0999908C8.8999939,3.0999908 3.1000061,8.8999939 3.1000061,16 3.1000061,23.099991 8.8999939,28.899994 16,28.899994 23.100006,28.899994 28.899994,23.099991 28.899994,16 28.899994,8.8999939 23.100006,3.0999908 16,3.0999908z M16,0C24.799988,0 32,7.1999969 32,16 32,24.800003 24.799988,32 16,32 7.1999817,32 0,24.800003 0,16 0,7.1999969 7.1999817,0 16,0z");
                        this.TailText = Application.Current.FindResourceSafe<string>("Cloud_Add_Group_Delete_Whole_Group");
                        break;
                    default:
                        break;
                }
            }
        }
        protected override void Add(object obj)
        {
            // Any command parameter other than the view model is ignored.
            if (obj is CloudAddGroupViewModel vm)
            {
                Project d = (Project)this.Tag;
                // State 0 adds every device found under this node.
                if (action == 0)
                {
                    int count = 0;
                    // Every visits the subtree; each device node adds one SelectedDeviceViewModel
                    // built from its Tag and is counted, and nested project nodes that have
                    // children switch to state 1.
                    this.Every(n =>
                    {
                        if (n is AllDeviceBaseTreeNodeDevice node)
                        {
                            GetAllDeviceList.ListClass gd = (GetAllDeviceList.ListClass)node.Tag;
                            vm.SelectedDevices.Add(new SelectedDeviceViewModel() { Sn = gd.Sn, Name = gd.Name });
                            count++;
                        }
                        else if (n is AllDeviceBaseTreeNodeProject project)
                        {
                            if (n.Count() > 0)
                            {
                                project.Action = 1;
                            }
                        }
                    });
                    // The project is marked added only if a device was found: three devices add
                    // three entries and flip Action to 1, while a project with none stays at 0 and
                    // its Id is not recorded.
                    if (count > 0)
                    {
                        vm.AddedGroupsIds.Add(d.Id);
                        this.Action = 1;
                    }
                }
                else if (action == 1)
                {
                    // State 1 drops this project's Id, then the walk collects serials, resets
                    // nested project and group nodes to 0 and drops the group Ids.
                    vm.AddedGroupsIds.Remove(d.Id);
                    List<string> sns = new List<string>();
                    this.Every(n =>
                    {
                        if (n is AllDeviceBaseTreeNodeDevice node)
                        {
                            GetAllDeviceList.ListClass gd = (GetAllDeviceList.ListClass)node.Tag;
                            sns.Add(gd.Sn);
                        }
                        else if (n is AllDeviceBaseTreeNodeProject project)
                        {
                            project.Action = 0;
                        }
                        else if (n is AllDeviceBaseTreeNodeGroup group)
                        {
                            vm.AddedGroupsIds.Remove(((Group)group.Tag).Id);
                            group.Action = 0;
                        }
                    });
                    // Selected entries are matched by Sn after the walk, so this also reaches
                    // entries added earlier by a device Click.
                    vm.SelectedDevices.RemoveRange(i => sns.Contains(i.Sn));
                    this.Action = 0;
                }
            }
        }

    }

    /// <summary>
    /// 分组的节点
    /// </summary>
    public class AllDeviceBaseTreeNodeGroup : AllDeviceBaseTreeNode
    {
        /// <summary>
        /// Backing value for Action; Add branches on this field.
        /// </summary>
        private int action;
        public AllDeviceBaseTreeNodeGroup(BaseTreeNode owner) : base(owner)
        {
            this.NodeType = AllDeviceBaseTreeNodeType.Group;
        }

        /// <summary>
        /// 0 表示添加；1 表示删除；
        /// </summary>
        public int Action
        {
            get { return action; }
            set
            {
                action = value;
                // Same mapping as the project node: 0 pairs the add icon and text, 1 the delete
                // ones, and other values change nothing.
                switch (value)
                {
                    case 0:
                        this.TailIconData = Geometry.Parse("M13.999983,6.0000002L17.900011,6.0000002 17.900011,14.099999 25.999995,14.099999 25.999995,18 17.900011,18 17.900011,26.099999 13.999983,26.099999 13.999983,18 5.8999995,18 5.8999995,14.099999 13.999983,14.099999z M15.999985,3.0999984C8.9000019,3.0999987 3.1000091,8.9000017 3.1000091,16 3.1000091,23.099999 8.9000019,28.900002 15.999985,28.900002 23.100027,28.900002 28.900021,23.099999 28.900021,16 28.900021,8.9000017 23.100027,3.0999987 15.999985,3.0999984z M15.999985,0C24.800042,1.9073195E-07 32,7.1999971 32,16 32,24.800003 24.800042,32 15.999985,32 7.1999887,32 0,24.800003 0,16 0,7.1999971 7.1999887,1.9073195E-07 15.999985,0z");
                        this.TailText = Application.Current.FindResourceSafe<string>("Cloud_Add_Group_Add_Whole_Group");
                        break;
                    case 1:
                        this.TailIconData = Geometry.Parse("M5.8999939,14.099991L26,14.099991 26,18 5.8999939,18z M16,3.0999908C8.8999939,3.0999908 3.1000061,8.8999939 3.1000061,16 3.1000061,23.099991 8.8999939,28.899994 16,28.899994 23.100006,28.899994 28.899994,23.099991 28.899994,16 28.899994,8.8999939 23.100006,3.0999908 16,3.0999908z M16,0C24.799988,0 32,7.1999969 32,16 32,24.800003 24.799988,32 16,32 7.1999817,32 0,24.800003 0,16 0,7.1999969 7.1999817,0 16,0z");
                        this.TailText = Application.Current.FindResourceSafe<string>("Cloud_Add_Group_Delete_Whole_Group");
                        break;
                    default:
                        break;
                }
            }
        }

        protected override void Add(object obj)
        {
            if (obj is CloudAddGroupViewModel vm)
            {
                // Tag was set to the Group in CreateSonNode, so the cast holds for nodes built
                // there.
                Group d = (Group)this.Tag;
                if (action == 0)
                {
                    int count = 0;
                    // Each device adds one selection entry and is counted; nested group nodes with
                    // children switch to state 1, but only this group's own Id is put into
                    // AddedGroupsIds below.
                    this.Every(n =>
                    {
                        if (n is AllDeviceBaseTreeNodeDevice node)
                        {
                            GetAllDeviceList.ListClass gd = (GetAllDeviceList.ListClass)node.Tag;
                            vm.SelectedDevices.Add(new SelectedDeviceViewModel() { Sn = gd.Sn, Name = gd.Name });
                            count++;
                        }
                        else if (n is AllDeviceBaseTreeNodeGroup group)
                        {
                            if (n.Count() > 0)
                            {
                                group.Action = 1;
                            }
                        }
                    });
                    // The group is marked added only when at least one device was added; for
                    // example, an empty group stays at 0.
                    if (count > 0)
                    {
                        vm.AddedGroupsIds.Add(d.Id);
                        this.Action = 1;
                    }
                }
                else if (action == 1)
                {
                    // Removal drops this Id and every nested group's Id, resets their Action to 0,
                    // and collects device serials for the filter below.
                    vm.AddedGroupsIds.Remove(d.Id);
                    List<string> sns = new List<string>();
                    this.Every(n =>
                    {
                        if (n is AllDeviceBaseTreeNodeDevice node)
                        {
                            GetAllDeviceList.ListClass gd = (GetAllDeviceList.ListClass)node.Tag;
                            sns.Add(gd.Sn);
                        }
                        else if (n is AllDeviceBaseTreeNodeGroup group)
                        {
                            vm.AddedGroupsIds.Remove(((Group)group.Tag).Id);
                            group.Action = 0;
                        }
                    });
                    // Entries are removed by Sn, so a device selected both through this group and
                    // by a single Click is removed by the same match.
                    vm.SelectedDevices.RemoveRange(i => sns.Contains(i.Sn));
                    this.Action = 0;
                }
            }

        }
    }

    /// <summary>
    /// 设备的节点
    /// </summary>
    public class AllDeviceBaseTreeNodeDevice : AllDeviceBaseTreeNode
    {
        public AllDeviceBaseTreeNodeDevice(BaseTreeNode owner) : base(owner)
        {
            // Device nodes are leaves under IsLeaf and carry no Action.
            this.NodeType = AllDeviceBaseTreeNodeType.Device;
        }

        /// <summary>
        /// Adds only this device: AddedGroupsIds and every Action stay unchanged, so the parent
        /// group's button still shows its add state.
        /// </summary>
        protected override void Click(object obj)
        {
            if (obj is CloudAddGroupViewModel vm)
            {
                GetAllDeviceList.ListClass d = (GetAllDeviceList.ListClass) this.Tag;
                vm.SelectedDevices.Add(new SelectedDeviceViewModel() {Sn = d.Sn, Name = d.Name});
            }
        }
    }
}
