/*
 * Lets the user pick a cloud project from a tree and then a device template for that project.
 * Loaded fetches the projects for the current user's token and turns them into the Groups tree
 * through AddDeviceTreeNode.FromApi. ChangeGroup, bound as TextChangedCommand, fetches the
 * templates for the selected node's Id, resets SelectedTemplate to 0 and replaces Templates. Both
 * handlers log any exception under LOG_GROUP and show its friendly text in a message box.
 */
using Common.Abstractions;
using Common.Models.APIResult;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using UICore.CloudAPIs;
using UICore.Wpf;
using UICore.Wpf.Controls;
using UICore.Wpf.Domain;
using UICore.Wpf.Internals;
using UICore.Wpf.Mvvm;
using UICore.Wpf.Mvvm.Models;

namespace UICore.ViewModels
{
    public class CloudAddDeviceViewModel : BaseViewModel
    {
        private const string LOG_GROUP = "AddDeviceDialogViewModel";
        private readonly IUserManager userManager;
        private readonly RpcCloudAPI cloudAPI;
        private readonly ISimpleLogger logger;
        #region 私有字段

        public string name;
        public bool cloudConfiguration;
        private long selectedTemplate;
        private ObservableCollection<ComboxItemViewModel<long?>> templates;
        private AddDeviceTreeNode groups;
        private AddDeviceTreeNode selectedItem;
        #endregion
        public CloudAddDeviceViewModel(IUserManager userManager, RpcCloudAPI cloudAPI,ISimpleLogger logger)
        {
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            this.cloudAPI = cloudAPI ?? throw new ArgumentNullException(nameof(cloudAPI));
            this.logger = logger;
        }

        public string Name { get => name; set => SetProperty(ref name, value); }



        #region 属性

        /// <summary>
        /// 分组节点
        /// </summary>
        public AddDeviceTreeNode Groups { get => groups; set => SetProperty(ref groups, value); }

        /// <summary>
        /// 选中项
        /// </summary>
        public AddDeviceTreeNode SelectedItem
        {
            get => selectedItem;
            set => SetProperty(ref selectedItem, value);
        }

        public bool CloudConfiguration { get => cloudConfiguration; set => SetProperty(ref cloudConfiguration, value); }
        public ObservableCollection<ComboxItemViewModel<long?>> Templates { get => templates; set => SetProperty(ref templates, value); }
        public long SelectedTemplate { get => selectedTemplate; set => SetProperty(ref selectedTemplate, value); }

        #endregion

        #region 命令

        /// <summary>
        /// 处理窗口加载的时候的委托
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                return new AnotherCommandImplementation(Loaded);
            }
        }
        /// <summary>
        /// 处理选择了改变Project之后的委托
        /// </summary>
        public ICommand TextChangedCommand
        {
            get
            {
                return new AnotherCommandImplementation(ChangeGroup);
            }
        }

        #endregion

        /// <summary>
        /// 选中项目的id
        /// </summary>
        public  long SelectedProject
        {
            get
            {
                // Reads SelectedItem without a null check and throws when nothing is selected,
                // which is why ChangeGroup tests SelectedItem first.
                return SelectedItem.Id;
            }
        }
        /// <summary>
        /// async void, so the command cannot observe failures. The try/catch here is the only place
        /// an exception from the cloud call is handled.
        /// </summary>
        private async void Loaded(object obj)
        {
            try
            {
                AddDeviceTreeNode projectNode = AddDeviceTreeNode.FromApi(await cloudAPI.GetAllProjectsAsync(userManager.CurrentUser.UToken,1));
               
                Groups = projectNode;
            }
            catch (Exception ex)
            {
                logger.Error("Loaded failed!", ex, LOG_GROUP);
                Application.Current.ShowWindowsMessageBox(ex.GetFriendlyError(), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        private async void ChangeGroup(object obj)
        {
            try
            {
                if (SelectedItem is null)
                {
                    return;
                }
                GetDeviceTemplResult  deviceTemplates=await cloudAPI.GetDeviceTempl(userManager.CurrentUser.UToken, SelectedProject);
                // Select is lazy: the projection runs only when the ObservableCollection is built
                // inside the Invoke call. Each item carries the template's Id and keeps the whole
                // template in Tag.
                var templateBinding=deviceTemplates.List.Select(i => new ComboxItemViewModel<long?> { Caption =i .TemplateName, Id = i .Id, Tag = i });
                // SelectedTemplate is cleared to 0 before the new list arrives, so no template id
                // from the previous project stays selected.
                SelectedTemplate =0;
                // Templates is replaced with a new collection rather than edited, and the
                // assignment goes through Application.Current.Invoke.
                Application.Current.Invoke(() => Templates = new ObservableCollection<ComboxItemViewModel<long?>>(templateBinding));
            }
            catch (Exception ex)
            {
                logger.Error("ChangeGroup failed!", ex, LOG_GROUP);
                Application.Current.ShowWindowsMessageBox(ex.GetFriendlyError(), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }
}
