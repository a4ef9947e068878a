/*
 * View model for the settings window. The constructor blocks while it reads the "config" and
 * "proxy" JSON configs, fills the proxy fields and selects the stored language from a fixed list
 * of English and Chinese. Confirm applies the selected language to the application and saves it as
 * "lang" in "config". It then sends "reload lang" to the service over RPC, updates the location
 * manager and closes the window given as the parameter. The proxy values are loaded for display,
 * and Confirm does not write them.
 */
using Common.Configurations;
using Common.Rpc.Grpc.Command;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using UICore.Location;
using UICore.Rpc;
using UICore.Wpf;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels;

public class SettingWindowViewModel : BaseViewModel
{
    private readonly ConfigHelper configHelper;
    private readonly LocationManager locationManager;
    private readonly RpcClientManager rpcClientManager;

    private bool proxyEnable;
    private string httpProxy;
    private int langSelectedIndex;

    public SettingWindowViewModel(ConfigHelper configHelper, LocationManager locationManager,
                                  RpcClientManager rpcClientManager)
    {
        this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
        this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
        this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));

        // Each GetResult() call blocks until the config read completes, so the constructor is
        // synchronous.
        var config = this.configHelper.GetJsonFileConfigAsync<InternalConfig>("config").GetAwaiter().GetResult();
        var proxyConfig = this.configHelper.GetJsonFileConfigAsync<ProxyConfig>("proxy").GetAwaiter().GetResult();
        ProxyEnable = proxyConfig?.ProxyEnable ?? false;
        HttpProxy = proxyConfig?.Http?.ToString();
        Languages = new()
        {
            new()
            {
                Name = "en",
                DisplayName = "English",
            },
            new()
            {
                Name = "zh-CN",
                DisplayName = "中文",
            },
        };
        // The stored language comes from the config read above, and it is null when that read
        // returned nothing.
        var lang = config?.Lang;
        // When the stored language is not in Languages, or is missing, the first entry is selected.
        var index = Languages.IndexOf(Languages.FirstOrDefault(i => i.Name.Equals(lang)));
        // For example, "en" maps to 0 and "zh-CN" to 1. Any other value makes IndexOf return -1,
        // which is replaced by 0.
        langSelectedIndex = index < 0 ? 0 : index;
    }

    #region Properties

    public bool ProxyEnable
    {
        get => proxyEnable;
        set => SetProperty(ref proxyEnable, value);
    }

    public string HttpProxy
    {
        get => httpProxy;
        set => SetProperty(ref httpProxy, value);
    }

    public int LangSelectedIndex
    {
        get => langSelectedIndex;
        set => SetProperty(ref langSelectedIndex, value);
    }

    public ObservableCollection<Common.Models.LangPair> Languages { get; set; }

    #endregion

    #region Commands

    public ICommand ConfirmCommand =>
        new AnotherCommandImplementation(Confirm);

    /// <summary>
    /// Being async void, Confirm does not give its caller any failure from the save or the RPC
    /// call.
    /// </summary>
    private async void Confirm(object obj)
    {
        var dialog = (Window)obj;
        // The index has to be a valid position in Languages or the indexer throws. The constructor
        // only ever sets 0 or 1.
        var lang = Languages[langSelectedIndex].Name;
        Application.Current.SetLanguage(lang);
        // The first lambda changes Lang on the existing config, and the last one builds a JSON
        // object holding only "lang".
        await this.configHelper.SaveJsonFileConfigAsync<InternalConfig>("config",
            o =>
            {
                o.Lang = lang;
            },
            "config.json",
            () =>
            {
                return new()
                {
                    { "lang", new JValue(lang) },
                };
            });
        // The RPC reload is issued after the config is saved, and then the location is changed and
        // the window closed.
        await rpcClientManager.GetClient().InvokeAsync(new CommandRequest { Name = "reload lang" }).Ok();
        locationManager.ChangeLocation();

        (obj as Window)?.Close();
    }

    #endregion
}
