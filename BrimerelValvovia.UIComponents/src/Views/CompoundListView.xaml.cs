using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Events;
using BrimerelValvovia.UIComponents.Classes;
using BrimerelValvovia.UIComponents.Controls;
using BrimerelValvovia.UIComponents.ViewModels;
using CommonServiceLocator;

namespace BrimerelValvovia.UIComponents.Views
{
    /// <summary>
    /// Interaction logic for CompoundListView.xaml
    /// </summary>
    public partial class CompoundListView : UserControl
    {
        /// <summary>
        /// Assigned only by the two-argument constructor. It stays null when the parameterless
        /// constructor is used.
        /// </summary>
        private IEventAggregator eventAggregator;


        /// <summary>
        /// WPF raises the change callback only when the value actually changes, so setting true
        /// twice in a row does not run it again.
        /// </summary>
        public static readonly DependencyProperty CurrentCursorProperty =
            DependencyProperty.Register("CurrentCursor", typeof(bool?),typeof(CompoundListView),
                                        new PropertyMetadata(CurrentCursorPropertyChanged));

        /// <summary>
        /// Setter for the CurrentCursor DependencyProperty.
        /// Used to set the value of the CurrentCursor property in the viewmodel.
        /// </summary>
        /// <param name="element">This user control.</param>
        /// <param name="value">The value the CurrentCursor DependencyProperty will be set to.</param>
        public static void SetCurrentCursor(UIElement element, bool? value)
        {
            element.SetValue(CurrentCursorProperty, value);
        }

        /// <summary>
        /// Getter for the CurrentCursor DependencyProperty.
        /// Used to get current value of the CurrentCursor property in the viewmodel.
        /// </summary>
        /// <param name="element">This user control.</param>
        /// <returns>The current value of the CurrentCursor DependencyProperty.</returns>
        public static Nullable<bool> GetCurrentCursor(UIElement element)
        {
            return (Nullable<bool>) element.GetValue(CurrentCursorProperty);
        }

        public static readonly DependencyProperty CommunicatorMessageProperty =
            DependencyProperty.Register("CommunicatorMessage", typeof(CommunicatorMessage),typeof(CompoundListView),
                                        new PropertyMetadata(CommunicatorMessagePropertyChanged));

        /// <summary>
        /// Setter for the CommunicatorMessage DependencyProperty.
        /// Used to set the value of the CommunicatorMessage property in the viewmodel
        /// </summary>
        /// <param name="element">This user control.</param>
        /// <param name="value">The value the CommunicatorMessage DependencyProperty will be set to.</param>
        public static void SetCommunicatorMessage(UIElement element, CommunicatorMessage value)
        {
            element.SetValue(CommunicatorMessageProperty, value);
        }
        
        /// <summary>
        /// Getter for the CommunicatorMessage DependencyProperty.
        /// Used to get current value of the CommunicatorMessage property in the viewmodel
        /// </summary>
        /// <param name="element">This user control.</param>
        /// <returns>The current value of the CommunicatorMessage DependencyProperty.</returns>
        public static CommunicatorMessage GetCommunicatorMessage(UIElement element)
        {
            return (CommunicatorMessage) element.GetValue(CommunicatorMessageProperty);
        }

        public static readonly DependencyProperty RefreshGridProperty =
            DependencyProperty.Register("RefreshGrid", typeof(bool?),typeof(CompoundListView),
                                        new PropertyMetadata(RefreshGridPropertyChanged));

        /// <summary>
        /// Setter for the RefreshGrid DependencyProperty.
        /// Used to set the value of the RefreshGrid property in the viewmodel
        /// </summary>
        /// <param name="element">This user control.</param>
        /// <param name="value">The value the RefreshGrid DependencyProperty will be set to.</param>
        public static void SetRefreshGrid(UIElement element, bool? value)
        {

            element.SetValue(RefreshGridProperty, value);
        }
        
        /// <summary>
        /// Getter for the RefreshGrid DependencyProperty.
        /// Used to get current value of the RefreshGrid property in the viewmodel
        /// </summary>
        /// <param name="element">This user control.</param>
        /// <returns>The current value of the RefreshGrid DependencyProperty.</returns>
        public static Nullable<bool> GetRefreshGrid(UIElement element)
        {
            return (Nullable<bool>) element.GetValue(RefreshGridProperty);
        }
       
        private static void CurrentCursorPropertyChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, not just this control.
            var NewCursorState = e.NewValue as bool?;
            

                if (NewCursorState == true)
                {
                    
                    Mouse.OverrideCursor = Cursors.Wait;
                   
                }
                else
                {
                    
                    Mouse.OverrideCursor = null;
                  
                }
            
        }

        /// <summary>
        /// This acts only on a change to true. A caller must set the value to something else before
        /// true will trigger another refresh.
        /// </summary>
        private static void RefreshGridPropertyChanged(DependencyObject d,DependencyPropertyChangedEventArgs e)
        {
            var clView = d as CompoundListView;
            if (clView != null)
            {
                var NewRefreshState = e.NewValue as bool?;
                if (NewRefreshState == true)
                {
                    // The DataContext must be a CompoundListViewmodel here. A null or different
                    // DataContext throws.
                    if (((CompoundListViewmodel) clView.DataContext).CompoundCollection != null)
                    {
                        // The compounds are copied into a new collection so that the grid and the
                        // view model both end up on a fresh instance holding the same items.
                        var TempCollection = new ObservableCollection<CompoundInfo>();
                        foreach (var aCompound in ((CompoundListViewmodel) clView.DataContext).CompoundCollection)
                        {
                            TempCollection.Add(aCompound);
                        }

                        // Clearing DataSource first makes the grid drop its current records before
                        // it binds to the copy.
                        clView.RecordsGrid.DataSource = null;
                        clView.RecordsGrid.DataSource = TempCollection;
                        ((CompoundListViewmodel)clView.DataContext).CompoundCollection = TempCollection;
                    }

                }

            }
        }

        private static void CommunicatorMessagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This casts to UserControl, so it works for any UserControl that carries this
            // property.
            var clView = d as UserControl;
            if (clView != null)
            {
                var communicator = clView.FindAncestor<Communicator>();
                // With no Communicator ancestor, the message is dropped without notice.
                if (communicator != null)
                {
                    var NewMessage = e.NewValue as CommunicatorMessage;
                    // A null message is ignored, so setting null leaves the previous text and type
                    // on screen.
                    if (NewMessage != null)
                    {
                        
                        communicator.MessageCommunicator.Message = NewMessage.MessageText;
                        communicator.MessageCommunicator.MessageType = NewMessage.MessageType;
                        
                    }


                }

            }
        }



        /// <summary>
        /// No DataContext is set here, so the view uses what it inherits or what the XAML supplies.
        /// The event aggregator stays null.
        /// </summary>
        public CompoundListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// isNewxCal defaults to false rather than null and is passed to the view model unchanged.
        /// </summary>
        public CompoundListView(bool isNew,bool? isNewxCal=false)
        {
            InitializeComponent();
            DataContext = new CompoundListViewmodel(isNew,isNewxCal);
            // ServiceLocator.Current must be configured before this constructor runs.
            eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
        }
    }
}
