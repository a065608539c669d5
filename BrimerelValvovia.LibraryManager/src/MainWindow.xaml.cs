namespace BrimerelValvovia.LibraryManager
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;
    using System.Xml.Serialization;

    using BrimerelValvovia.UIComponents.BaseClasses;
    using BrimerelValvovia.UIComponents.Classes;
    using BrimerelValvovia.UIComponents.Constants;
    using BrimerelValvovia.UIComponents.Events;
    using BrimerelValvovia.UIComponents.Interface;
    using BrimerelValvovia.UIComponents.ViewModels;
    using BrimerelValvovia.UIComponents.Views;

    using Prism.Commands;
    using Prism.Events;

    /// <summary>
    /// The shell: ribbon, workspace tabs inside the message communicator, and the start page.
    /// </summary>
    public partial class MainWindow
    {
        #region constants and fields

        /// <summary>
        /// The aggregator the views and view models resolve through the service locator.
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        /// <summary>
        /// Filters handed over by a search workspace for the next new search workspace.
        /// </summary>
        private List<KeyValuePair<string, object>> pendingSearchFilter;

        #endregion constants and fields

        #region ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        /// <param name="eventAggregator">The application's event aggregator.</param>
        public MainWindow(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            this.RecentFiles = new ObservableCollection<IRecentFileEntry>();
            this.NewSearchCommand = new DelegateCommand(() => this.eventAggregator.GetEvent<AddWorkSpaceEvent>().Publish(2));
            this.OpenRecentLibraryCommand = new DelegateCommand<object>(this.OpenRecentLibrary);
            this.InitializeComponent();
            this.DataContext = this;

            // The browse, maintain, build and edit tabs act on the one browse workspace.
            this.BrowseTab.DataContext = this.BrowseModel;
            this.MaintainTab.DataContext = this.BrowseModel;
            this.BuildTab.DataContext = this.BrowseModel;
            this.EditTab.DataContext = this.BrowseModel;

            this.eventAggregator.GetEvent<AddWorkSpaceEvent>().Subscribe(this.OnAddWorkSpace);
            this.eventAggregator.GetEvent<RevokeDialogueEvent>().Subscribe(this.OnRevokeDialogue);
            this.eventAggregator.GetEvent<SearchViewTabHeaderEvent>().Subscribe(this.OnSearchViewTabHeader);
            this.eventAggregator.GetEvent<SearchViewFilterChangeEvent>().Subscribe(this.OnSearchViewFilterChange);
            this.eventAggregator.GetEvent<SetEditTabVisibilityEvent>().Subscribe(this.OnSetEditTabVisibility);
            this.LoadRecentFiles();
        }

        #endregion ctors

        #region properties

        /// <summary>
        /// Gets the view model of the browse workspace.
        /// </summary>
        public BrowseViewModel BrowseModel => (BrowseViewModel)this.Browse.DataContext;

        /// <summary>
        /// Gets the libraries last used, most recent first.
        /// </summary>
        public ObservableCollection<IRecentFileEntry> RecentFiles { get; }

        /// <summary>
        /// Gets the command that opens a new search workspace.
        /// </summary>
        public DelegateCommand NewSearchCommand { get; }

        /// <summary>
        /// Gets the command that opens a library of the recent list in the browse workspace.
        /// </summary>
        public DelegateCommand<object> OpenRecentLibraryCommand { get; }

        /// <summary>
        /// Gets the command that opens a library chosen by the user in the browse workspace.
        /// </summary>
        public DelegateCommand OpenLibraryCommand => this.BrowseModel.OpenLibraryCommand;

        /// <summary>
        /// Gets the command that creates a new library in the browse workspace.
        /// </summary>
        public DelegateCommand NewLibraryCommand => this.BrowseModel.NewLibraryCommand;

        #endregion properties

        #region methods

        /// <summary>
        /// Opens the library in the browse workspace as the start page opens a recent library; an
        /// empty path opens nothing.
        /// </summary>
        /// <param name="path">Path of the library file.</param>
        public void OpenLibrary(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            this.OpenRecentLibrary(new RecentFileEntry { FileName = Path.GetFileName(path), Directory = path });
        }

        /// <summary>
        /// Shows the workspace that a view model asks for.
        /// </summary>
        /// <param name="workSpace">0 search renamed, 1 browse, 2 new search, 3 new compound list,
        /// 4 open compound list, 5 compound list renamed, or the sequence editor.</param>
        private void OnAddWorkSpace(int workSpace)
        {
            switch (workSpace)
            {
                case 1:
                    this.ShowWorkspace(this.BrowseWorkspace);
                    break;
                case 0:
                case 5:
                    this.SetHeader(this.Workspaces.SelectedItem as TabItem);
                    break;
                case 2:
                    this.AddSearchWorkspace();
                    break;
                case 3:
                    this.AddCompoundList(new CompoundListView(true));
                    break;
                case 4:
                    this.AddCompoundList(new CompoundListView(false));
                    break;
                case UXLibrary.Common.App.EnumTabId.XcaliburSequenceEditor:
                    this.AddCompoundList(new CompoundListView(false, true));
                    break;
            }

            this.LoadRecentFiles();
        }

        /// <summary>
        /// Closes the File menu before a view model shows a file dialog.
        /// </summary>
        private void OnRevokeDialogue(bool revoke)
        {
            if (revoke)
            {
                this.FileMenu.IsSubmenuOpen = false;
            }
        }

        /// <summary>
        /// Renames the tab of the search workspace that ran a search.
        /// </summary>
        private void OnSearchViewTabHeader(SearchViewModel searchViewModel)
        {
            this.SetHeader(this.Workspaces.Items.OfType<TabItem>().FirstOrDefault(t => (t.Content as FrameworkElement)?.DataContext == searchViewModel));
        }

        /// <summary>
        /// Keeps the filters for the search workspace that is added next.
        /// </summary>
        private void OnSearchViewFilterChange(List<KeyValuePair<string, object>> filter)
        {
            this.pendingSearchFilter = filter;
        }

        /// <summary>
        /// Shows or hides the contextual Edit tab.
        /// </summary>
        private void OnSetEditTabVisibility(bool visible)
        {
            this.EditTab.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Adds a search workspace, with the handed-over filters or else with libraries from the
        /// default search options or the user.
        /// </summary>
        private void AddSearchWorkspace()
        {
            var search = new Search(LoadDefaultSearchParameters());
            var searchViewModel = (SearchViewModel)search.DataContext;
            var filter = this.pendingSearchFilter;
            this.pendingSearchFilter = null;
            if (filter != null)
            {
                // The first entry, IsNewSearchView, is set before the values that depend on it.
                foreach (var item in filter)
                {
                    typeof(SearchViewModel).GetProperty(item.Key).SetValue(searchViewModel, item.Value);
                }
            }
            else if (!searchViewModel.PopulateSearchParametersToNewWorkSpace())
            {
                return;
            }

            this.AddWorkspace(search);
        }

        /// <summary>
        /// Adds a compound list workspace once its list is created or read.
        /// </summary>
        private void AddCompoundList(CompoundListView compoundListView)
        {
            if (((CompoundListViewmodel)compoundListView.DataContext).OpenAndInitializeCompoundList())
            {
                this.AddWorkspace(compoundListView);
            }
        }

        private void AddWorkspace(FrameworkElement view)
        {
            var tab = new TabItem { Content = view };
            this.Workspaces.Items.Add(tab);
            this.ShowWorkspace(tab);
        }

        private void ShowWorkspace(TabItem tab)
        {
            tab.Visibility = Visibility.Visible;
            this.SetHeader(tab);
            this.Workspaces.SelectedItem = tab;
        }

        private void SetHeader(TabItem tab)
        {
            if ((tab?.Content as FrameworkElement)?.DataContext is BaseViewModel viewModel)
            {
                tab.Header = viewModel.TabHeader;
            }
        }

        /// <summary>
        /// Points the ribbon at the selected workspace and tells the communicator its message.
        /// </summary>
        private void Workspaces_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source != this.Workspaces)
            {
                return;
            }

            var viewModel = ((this.Workspaces.SelectedItem as TabItem)?.Content as FrameworkElement)?.DataContext as BaseViewModel;
            if (viewModel is SearchViewModel)
            {
                this.SearchTab.DataContext = viewModel;
                this.SearchTab.IsEnabled = true;
                this.Ribbon.SelectedItem = this.SearchTab;
            }
            else if (viewModel is CompoundListViewmodel compoundList)
            {
                // The selected compound list, also one just added, works on the browse workspace's library.
                this.BrowseModel.CompoundListViewModel = compoundList;
                compoundList.DataBaseFile = this.BrowseModel.DataBaseFile;
                compoundList.IsReadOnly = this.BrowseModel.ReadOnly;
                this.EditCompoundListTab.DataContext = viewModel;
                this.EditCompoundListTab.IsEnabled = true;
                this.Ribbon.SelectedItem = this.EditCompoundListTab;
            }
            else if (viewModel is BrowseViewModel && (this.Ribbon.SelectedItem as FrameworkElement)?.DataContext != viewModel)
            {
                this.Ribbon.SelectedItem = this.BrowseTab;
            }

            if (viewModel != null)
            {
                this.eventAggregator.GetEvent<WorkAreaSelectedTabChangeEvent>().Publish(viewModel.InfobarMessage);
            }
        }

        /// <summary>
        /// Tells the browse workspace whether the Build tab is open; import and editing depend on it.
        /// </summary>
        private void Ribbon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source != this.Ribbon || this.Browse == null)
            {
                return;
            }

            DatabaseSecurity.IsBuildTabOpen = this.BrowseModel.IsBuildTabOpen = this.Ribbon.SelectedItem == this.BuildTab;
        }

        /// <summary>
        /// Reads the recent library list that the view models keep.
        /// </summary>
        private void LoadRecentFiles()
        {
            this.RecentFiles.Clear();
            string path = new RecentFileEntry().GetRecentFileListPath();
            if (!File.Exists(path))
            {
                return;
            }

            var doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlNode node in doc.SelectNodes("//MostRecentDbFiles//MostRecentFileEntry"))
            {
                this.RecentFiles.Add(new RecentFileEntry { FileName = node.Attributes["FileName"].Value, Directory = node.Attributes["Directory"].Value });
            }
        }

        private void OpenRecentLibrary(object param)
        {
            var recentFile = param as IRecentFileEntry;
            if (recentFile != null && !File.Exists(recentFile.Directory))
            {
                MessageBox.Show(Properties.Resources.RecentFileNotExists, Properties.Resources.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            this.BrowseModel.OpenRecentLibraryCommand.Execute(param);
        }

        /// <summary>
        /// Loads the saved default search options, or the built-in defaults when none are saved.
        /// </summary>
        private static IDefaultSearchParameters LoadDefaultSearchParameters()
        {
            IDefaultSearchParameters defaultSearchParameters = new DefaultSearchParameters();
            string path = defaultSearchParameters.GetSearchOptionsFilePath();
            if (!File.Exists(path))
            {
                defaultSearchParameters.GetDefaultValues();
                return defaultSearchParameters;
            }

            using (var stream = File.OpenRead(path))
            {
                return (IDefaultSearchParameters)new XmlSerializer(typeof(DefaultSearchParameters)).Deserialize(stream);
            }
        }

        private void Options_Click(object sender, RoutedEventArgs e)
        {
            new Options { Owner = this }.ShowDialog();

            // The options may have changed the open library's access; its views take the new state.
            if (!string.IsNullOrEmpty(this.BrowseModel.DataBaseFile))
            {
                this.eventAggregator.GetEvent<DataBaseSecurityEvent>().Publish(new DatabaseSecurity());
            }
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            new AboutBox { Owner = this }.ShowDialog();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Asks to save each changed compound list (a failed save keeps the window open), then
        /// unsubscribes the browse workspace and deletes the working copies.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            foreach (var compoundList in this.Workspaces.Items.OfType<TabItem>().Select(t => (t.Content as FrameworkElement)?.DataContext).OfType<CompoundListViewmodel>())
            {
                if ((compoundList.IsListDirty || compoundList.IsValueChanged) && !compoundList.CheckToSaveChanges())
                {
                    e.Cancel = true;
                    return;
                }
            }

            this.BrowseModel.UnsubscribeEvents();
            BrowseViewModel.CleanFiles(ApplicationCache.TempFolderPath);
        }

        #endregion methods
    }
}
