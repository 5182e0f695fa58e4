#pragma warning disable 1591

namespace ObdaRix.Presentation
{
    /// <summary>
    /// Sign-in steps (email, code, OAuth). May be shown as a full screen or as a
    /// dialog body with the caller's own title.
    /// </summary>
#if false // made by CsWinRT
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.ObdaRix_PresentationVtableClasses.ObdaRix_Presentation_AdvancedPageWinRTTypeDetails))]
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IUIElementOverrides")]
#endif
    public sealed partial class SignInView : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        private global::ObdaRix.Presentation.SignInViewModel viewModel;

        /// <summary>
        /// Whether the leading heading is shown; a host that supplies its own title hides
        /// it.
        /// </summary>
        public bool ShowsHeading
        {
            get
            {
                // Reading this before InitializeComponent has run throws, because Heading is only
                // assigned when the markup connects element 2.
                return this.Heading.Visibility == global::Microsoft.UI.Xaml.Visibility.Visible;
            }
            set
            {
                // Collapsed rather than hidden, so the heading takes no space in the panel's
                // 16-pixel spacing when a host supplies its own title.
                this.Heading.Visibility = value ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// InitializeComponent must run before any member that touches Heading, Bindings or the
        /// connected controls, since all of them are assigned while the markup loads.
        /// </summary>
        public SignInView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model every binding reads. While it is null, every click handler and two-way
        /// write-back does nothing, and no values are pushed.
        /// </summary>
        public global::ObdaRix.Presentation.SignInViewModel ViewModel
        {
            get
            {
                return viewModel;
            }

            set
            {
                // The new instance must be stored before Update runs, because Update reads it back
                // through this property.
                viewModel = value;
                // Update pushes every bound value again, including the one-time texts and actions.
                // It also moves the PropertyChanged subscription from the previous view model to
                // this one. Without it, a view model swapped after load would not be shown, and
                // the old one would go on driving the controls.
                Bindings.Update();
            }
        }

        /// <summary>
        /// The bar severity for an inline notice or problem — quiet (informational) or error levels.
        /// </summary>
        public static global::Microsoft.UI.Xaml.Controls.InfoBarSeverity SeverityOf(bool isQuiet)
        {
            // True maps to Informational and false to Error. The bar's open state and message come
            // from their own bindings, so this only picks the colour and icon.
            return isQuiet ? global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational : global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error;
        }

        private void OnEmailKeyDown(object sender, global::Microsoft.UI.Xaml.Input.KeyRoutedEventArgs args)
        {
            // Enter in the email box does the same as the send-code button.
            SubmitOnEnter(args, ViewModel.SendCode);
        }

        private void OnCodeKeyDown(object sender, global::Microsoft.UI.Xaml.Input.KeyRoutedEventArgs args)
        {
            // Enter in the code box does the same as the continue button.
            SubmitOnEnter(args, ViewModel.Verify);
        }

        /// <summary>
        /// Shared Enter handling for both text boxes. Every other key passes through untouched.
        /// </summary>
        private static void SubmitOnEnter(global::Microsoft.UI.Xaml.Input.KeyRoutedEventArgs args, global::ObdaRix.Presentation.BusyAction action)
        {
            if (args.Key == global::Windows.System.VirtualKey.Enter)
            {
                // Marking the key handled stops Enter from routing further up the tree, so the
                // surrounding panel or dialog does not act on the same press.
                args.Handled = true;
                // Called with a null parameter. Whether a busy action already in flight is skipped
                // is left to BusyAction.
                action.Execute(null);
            }
        }

#if false // made by the XAML compiler
        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///ObdaRix.Presentation/Views/SignInView.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }

        /// <summary>
        /// Connect
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void Connect(int connectionId, object target)
        {
            // The numbers match element ids in the markup. Only the heading panel and the two text
            // boxes need wiring here; all other elements are connected by the bindings object.
            switch(connectionId)
            {
            case 2:
                // This is the only place Heading is set, so ShowsHeading works only after this
                // case has run.
                this.Heading = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                break;
            // Element 8 is the code box. Its KeyDown is attached here because it goes to a method
            // on the view, not through a binding.
            case 8:
                {
                    global::Microsoft.UI.Xaml.Controls.TextBox element8 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    ((global::Microsoft.UI.Xaml.UIElement)element8).KeyDown += this.OnCodeKeyDown;
                }
                break;
            // Element 12 is the email box.
            case 12:
                {
                    global::Microsoft.UI.Xaml.Controls.TextBox element12 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                    ((global::Microsoft.UI.Xaml.UIElement)element12).KeyDown += this.OnEmailKeyDown;
                }
                break;
            default:
                break;
            }
            // Set again so a later InitializeComponent call returns at once, even if loading
            // connected elements by another route.
            _contentLoaded = true;
        }

        /// <summary>
        /// GetBindingConnector(int connectionId, object target)
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            // Id 1 is the root control. It owns the single bindings object for the whole view.
            if(connectionId == 1)
            {
                global::Microsoft.UI.Xaml.Controls.UserControl element1 = (global::Microsoft.UI.Xaml.Controls.UserControl)target;
                SignInView_obj1_Bindings bindings = new SignInView_obj1_Bindings();
                returnValue = bindings;
                // The data root has to be set before the first update, or every TryGet path reads
                // a null view.
                bindings.SetDataRoot(this);
                // Stored so the ViewModel setter can call Update on it later.
                this.Bindings = bindings;
                ((global::Microsoft.UI.Xaml.FrameworkElement)element1).Loading += bindings.Loading;
            }
            return returnValue;
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        private static class XamlBindingSetters
        {
            /// <summary>
            /// Each setter writes one property. They are shared between every element that binds
            /// the same kind of property.
            /// </summary>
            public static void Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(global::Microsoft.UI.Xaml.Controls.InfoBar obj, bool value)
            {
                obj.IsOpen = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(global::Microsoft.UI.Xaml.Controls.InfoBar obj, string value, string targetNullValue)
            {
                // A null message falls back to the null-target value when one is given. With the
                // null passed at every call here, it becomes an empty string.
                if (value == null && targetNullValue != null) value = targetNullValue;
                // Message is not left null; null is turned into an empty string.
                obj.Message = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_InfoBar_Severity(global::Microsoft.UI.Xaml.Controls.InfoBar obj, global::Microsoft.UI.Xaml.Controls.InfoBarSeverity value)
            {
                obj.Severity = value;
            }
            public static void Set_Microsoft_UI_Xaml_UIElement_Visibility(global::Microsoft.UI.Xaml.UIElement obj, global::Microsoft.UI.Xaml.Visibility value)
            {
                obj.Visibility = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBox_Header(global::Microsoft.UI.Xaml.Controls.TextBox obj, object value, string targetNullValue)
            {
                // Header is an object, so the fallback goes through a conversion, and null itself
                // is allowed to reach the control.
                if (value == null && targetNullValue != null) value = global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                obj.Header = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBox_IsReadOnly(global::Microsoft.UI.Xaml.Controls.TextBox obj, bool value)
            {
                obj.IsReadOnly = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBox_MaxLength(global::Microsoft.UI.Xaml.Controls.TextBox obj, int value)
            {
                obj.MaxLength = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBox_PlaceholderText(global::Microsoft.UI.Xaml.Controls.TextBox obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null) value = targetNullValue;
                obj.PlaceholderText = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBox_Text(global::Microsoft.UI.Xaml.Controls.TextBox obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null) value = targetNullValue;
                // Null text becomes empty, so a view model that clears Code or Email to null shows
                // an empty box. The box then writes an empty string, not null, back through the
                // two-way path.
                obj.Text = value ?? global::System.String.Empty;
            }
            public static void Set_ObdaRix_Presentation_BusyButton_Action(global::ObdaRix.Presentation.BusyButton obj, global::ObdaRix.Presentation.BusyAction value, string targetNullValue)
            {
                // The action may end up null, because every call here passes a null fallback. The
                // button then has no action.
                if (value == null && targetNullValue != null) value = (global::ObdaRix.Presentation.BusyAction) global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::ObdaRix.Presentation.BusyAction), targetNullValue);
                obj.Action = value;
            }
            public static void Set_ObdaRix_Presentation_BusyButton_Text(global::ObdaRix.Presentation.BusyButton obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null) value = targetNullValue;
                obj.Text = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(global::Microsoft.UI.Xaml.Controls.ContentControl obj, object value, string targetNullValue)
            {
                if (value == null && targetNullValue != null) value = global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                // Content may be set to null, which leaves the button without content.
                obj.Content = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(global::Microsoft.UI.Xaml.Controls.Control obj, bool value)
            {
                obj.IsEnabled = value;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(global::Microsoft.UI.Xaml.Controls.TextBlock obj, string value, string targetNullValue)
            {
                if (value == null && targetNullValue != null) value = targetNullValue;
                obj.Text = value ?? global::System.String.Empty;
            }
            public static void Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(global::Microsoft.UI.Xaml.Controls.ProgressRing obj, bool value)
            {
                obj.IsActive = value;
            }
        };

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        [global::WinRT.WinRTExposedType(typeof(global::WinRT.ObdaRix_PresentationVtableClasses.ObdaRix_Presentation_RecordingSetupBar_RecordingSetupBar_obj1_BindingsWinRTTypeDetails))]
        [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IComponentConnector")]
        private class SignInView_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, global::ObdaRix.Presentation.SignInView.ISignInView_Bindings
        {
            // Fields for each control that has bindings.
            private global::ObdaRix.Presentation.SignInView dataRoot;
            private bool initialized = false;
            /// <summary>
            /// Bit 31 marks a full update that is not split into phases. As an int this value is
            /// negative, which does not matter because it is only ever used as a bit mask.
            /// </summary>
            private const int NOT_PHASED = (1 << 31);
            /// <summary>
            /// Bit 30 marks an update caused by a property-change notification, as opposed to a
            /// full Update call.
            /// </summary>
            private const int DATA_CHANGED = (1 << 30);

            private global::Microsoft.UI.Xaml.Controls.InfoBar obj3;
            private global::Microsoft.UI.Xaml.Controls.InfoBar obj4;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj5;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj6;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj7;
            private global::Microsoft.UI.Xaml.Controls.TextBox obj8;
            private global::ObdaRix.Presentation.BusyButton obj9;
            private global::ObdaRix.Presentation.BusyButton obj10;
            private global::Microsoft.UI.Xaml.Controls.HyperlinkButton obj11;
            private global::Microsoft.UI.Xaml.Controls.TextBox obj12;
            private global::ObdaRix.Presentation.BusyButton obj13;
            private global::Microsoft.UI.Xaml.Controls.HyperlinkButton obj14;
            private global::Microsoft.UI.Xaml.Controls.Button obj15;
            private global::Microsoft.UI.Xaml.Controls.Button obj16;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj17;
            private global::Microsoft.UI.Xaml.Controls.Button obj18;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj19;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj20;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj21;
            private global::Microsoft.UI.Xaml.Controls.Button obj22;
            private global::Microsoft.UI.Xaml.Controls.ProgressRing obj23;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj24;
            private global::Microsoft.UI.Xaml.Controls.ProgressRing obj25;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj26;
            private global::ObdaRix.Presentation.BusyButton obj27;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj28;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj29;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj11Click;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj14Click;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj15Click;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj16Click;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj18Click;
            private global::Microsoft.UI.Xaml.RoutedEventHandler obj22Click;

            /// <summary>
            /// Function bindings are queued by name so that each runs once per update, however many
            /// inputs asked for it.
            /// </summary>
            private global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate> PendingFunctionBindings = new global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate>();

            private SignInView_obj1_BindingsTracking bindingsTracking;

            public SignInView_obj1_Bindings()
            {
                // The tracking object holds this bindings object only through a weak reference.
                // The view model's event therefore keeps only the tracker alive, not these
                // bindings.
                this.bindingsTracking = new SignInView_obj1_BindingsTracking(this);
            }

            /// <summary>
            /// Stores each bound element under its markup id. Elements with Click get a handler
            /// that calls the view model, looked up afresh on every click.
            /// </summary>
            public void Connect(int connectionId, object target)
            {
                switch(connectionId)
                {
                    case 3:
                        {
                            this.obj3 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        }
                        break;
                    case 4:
                        {
                            this.obj4 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.InfoBar>(target);
                        }
                        break;
                    case 5:
                        {
                            this.obj5 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        }
                        break;
                    case 6:
                        {
                            this.obj6 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        }
                        break;
                    case 7:
                        {
                            this.obj7 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        }
                        break;
                    case 8:
                        {
                            this.obj8 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                            // Registers a callback on the code box's Text property so that typing
                            // is copied back into the view model's Code.
                            this.bindingsTracking.RegisterTwoWayListener_8(this.obj8);
                        }
                        break;
                    case 9:
                        {
                            this.obj9 = global::WinRT.CastExtensions.As<global::ObdaRix.Presentation.BusyButton>(target);
                        }
                        break;
                    case 10:
                        {
                            this.obj10 = global::WinRT.CastExtensions.As<global::ObdaRix.Presentation.BusyButton>(target);
                        }
                        break;
                    case 11:
                        {
                            this.obj11 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                            // Each click reads dataRoot.ViewModel at that moment, so a view model
                            // swapped later receives the clicks without rewiring. A click while it
                            // is null is ignored.
                            obj11Click= (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, global::Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                            {
                                if (this.dataRoot != null)
                                {
                                    if (this.dataRoot.ViewModel != null)
                                    {
                                        this.dataRoot.ViewModel.UseDifferentEmail();
                                    }
                                }
                            }
                            );
                            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj11).Click += obj11Click;
                        }
                        break;
                    case 12:
                        {
                            this.obj12 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                            // The email box gets the same write-back to the view model's Email.
                            this.bindingsTracking.RegisterTwoWayListener_12(this.obj12);
                        }
                        break;
                    case 13:
                        {
                            this.obj13 = global::WinRT.CastExtensions.As<global::ObdaRix.Presentation.BusyButton>(target);
                        }
                        break;
                    case 14:
                        {
                            this.obj14 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                            obj14Click= (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, global::Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                            {
                                if (this.dataRoot != null)
                                {
                                    if (this.dataRoot.ViewModel != null)
                                    {
                                        this.dataRoot.ViewModel.ShowMethods();
                                    }
                                }
                            }
                            );
                            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj14).Click += obj14Click;
                        }
                        break;
                    case 15:
                        {
                            this.obj15 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                            obj15Click= (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, global::Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                            {
                                if (this.dataRoot != null)
                                {
                                    if (this.dataRoot.ViewModel != null)
                                    {
                                        this.dataRoot.ViewModel.SignInWithApple();
                                    }
                                }
                            }
                            );
                            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj15).Click += obj15Click;
                        }
                        break;
                    case 16:
                        {
                            this.obj16 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                            obj16Click= (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, global::Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                            {
                                if (this.dataRoot != null)
                                {
                                    if (this.dataRoot.ViewModel != null)
                                    {
                                        this.dataRoot.ViewModel.SignInWithGoogle();
                                    }
                                }
                            }
                            );
                            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj16).Click += obj16Click;
                        }
                        break;
                    case 17:
                        {
                            this.obj17 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 18:
                        {
                            this.obj18 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                            obj18Click= (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, global::Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                            {
                                if (this.dataRoot != null)
                                {
                                    if (this.dataRoot.ViewModel != null)
                                    {
                                        this.dataRoot.ViewModel.ChooseEmail();
                                    }
                                }
                            }
                            );
                            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj18).Click += obj18Click;
                        }
                        break;
                    case 19:
                        {
                            this.obj19 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                        }
                        break;
                    case 20:
                        {
                            this.obj20 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 21:
                        {
                            this.obj21 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 22:
                        {
                            this.obj22 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                            obj22Click= (global::Microsoft.UI.Xaml.RoutedEventHandler)((object p0, global::Microsoft.UI.Xaml.RoutedEventArgs p1) =>
                            {
                                if (this.dataRoot != null)
                                {
                                    if (this.dataRoot.ViewModel != null)
                                    {
                                        this.dataRoot.ViewModel.CancelProvider();
                                    }
                                }
                            }
                            );
                            ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.obj22).Click += obj22Click;
                        }
                        break;
                    case 23:
                        {
                            this.obj23 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                        }
                        break;
                    case 24:
                        {
                            this.obj24 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 25:
                        {
                            this.obj25 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
                        }
                        break;
                    case 26:
                        {
                            this.obj26 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 27:
                        {
                            this.obj27 = global::WinRT.CastExtensions.As<global::ObdaRix.Presentation.BusyButton>(target);
                        }
                        break;
                    case 28:
                        {
                            this.obj28 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    case 29:
                        {
                            this.obj29 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                        }
                        break;
                    default:
                        break;
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
            {
                return null;
            }
            /// <summary>
            /// Runs the first full update only once. A later Loading or Activated call does nothing
            /// until StopTracking resets the flag.
            /// </summary>
            public void Initialize()
            {
                if (!initialized)
                {
                    Update();
                }
            }

            public void Update()
            {
                // A full pass with NOT_PHASED passes every phase check, so one-time bindings such
                // as the texts, actions and CodeLength are also written.
                this.Update_(this.dataRoot, NOT_PHASED);
                // Set only after the pass, so Text changes caused by the first push are not
                // written back to the view model.
                initialized = true;
            }

            public void StopTracking()
            {
                // Unsubscribes from the view model's PropertyChanged event. Until Update or
                // Initialize runs again, view model changes no longer reach the controls.
                this.bindingsTracking.ReleaseAllListeners();
                // Cleared so that the next Initialize runs a full update, and so that two-way
                // write-back stops meanwhile.
                initialized = false;
            }

            public void DisconnectUnloadedObject(int connectionId)
            {
                // Every element here is always loaded, so there is nothing to disconnect, and any
                // call throws.
                throw new global::System.ArgumentException("No unloadable elements to disconnect.");
            }

            public bool SetDataRoot(object newDataRoot)
            {
                // Listeners are released even when the new root is null. In that case the old
                // dataRoot is kept, but it is no longer subscribed.
                this.bindingsTracking.ReleaseAllListeners();
                if (newDataRoot != null)
                {
                    this.dataRoot = global::WinRT.CastExtensions.As<global::ObdaRix.Presentation.SignInView>(newDataRoot);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Either activation or loading may trigger the first update. Whichever comes first
            /// does the work, and the other finds initialized set.
            /// </summary>
            public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
            {
                this.Initialize();
            }
            public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
            {
                this.Initialize();
            }
            /// <summary>
            /// Succeeds only when the view and its view model both exist. Otherwise the severity
            /// binding is skipped, not set from a default.
            /// </summary>
            private bool TryGet_ViewModel_IsProblemQuiet(out bool val)
            {
                global::ObdaRix.Presentation.SignInViewModel obj;
                if (TryGet_ViewModel(out obj) && obj != null)
                {
                    val = obj.IsProblemQuiet;
                    return true;
                }
                val = default(bool);
                return false;
            }

            private bool TryGet_ViewModel(out global::ObdaRix.Presentation.SignInViewModel val)
            {
                global::ObdaRix.Presentation.SignInView obj;
                if (TryGet_(out obj) && obj != null)
                {
                    val = obj.ViewModel;
                    return true;
                }
                val = default(global::ObdaRix.Presentation.SignInViewModel);
                return false;
            }

            /// <summary>
            /// Always reports success. Null checks on the root are left to each caller.
            /// </summary>
            private bool TryGet_(out global::ObdaRix.Presentation.SignInView val)
            {
                val = this.dataRoot;
                return true;
            }

            /// <summary>
            /// Severity is computed from IsProblemQuiet through SeverityOf and written to the
            /// problem bar, element 4.
            /// </summary>
            private void Invoke_ObdaRix_Presentation_SignInView_M_SeverityOf_1261035656(int phase)
            {
                bool p0;
                if (TryGet_ViewModel_IsProblemQuiet(out p0))
                {
                    global::Microsoft.UI.Xaml.Controls.InfoBarSeverity value = SignInView.SeverityOf(p0);
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Severity(obj4, value);
                    }
                }
            }

            /// <summary>
            /// The queue is swapped for a fresh one before any function runs. Anything queued
            /// during these calls waits for the next update instead of changing the collection
            /// being enumerated.
            /// </summary>
            private void CompleteUpdate(int phase)
            {
                var functionsToCall = this.PendingFunctionBindings;
                this.PendingFunctionBindings = new global::System.Collections.Generic.Dictionary<string, InvokeFunctionDelegate>();

                foreach (var function in functionsToCall.Values)
                {
                    function(phase);
                }
            }
            /// <summary>
            /// Function bindings and CodeLength are queued or set even when the view is null. The
            /// Invoke path then finds no view model and skips the write.
            /// </summary>
            private void Update_(global::ObdaRix.Presentation.SignInView obj, int phase)
            {
                if (obj != null)
                {
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        // Also moves the PropertyChanged subscription to the current view model
                        // before reading its values.
                        this.Update_ViewModel(obj.ViewModel, phase);
                    }
                }
                this.Update_ObdaRix_Presentation_SignInView_M_SeverityOf_1261035656(phase);
                // CodeLength is static, so the code box's MaxLength is set only on full updates
                // and never follows change notifications.
                this.Update_ObdaRix_Presentation_SignInViewModel_CodeLength(global::ObdaRix.Presentation.SignInViewModel.CodeLength, phase);
                // Runs last so the severity is computed once, after every plain value for this
                // pass has been written.
                CompleteUpdate(phase);
            }
            private void Update_ViewModel(global::ObdaRix.Presentation.SignInViewModel obj, int phase)
            {
                // Subscribes to the current view model, or unsubscribes when it is null, before
                // its values are read.
                this.bindingsTracking.UpdateChildListeners_ViewModel(obj);
                if (obj != null)
                {
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_ViewModel_HasNotice(obj.HasNotice, phase);
                        this.Update_ViewModel_Notice(obj.Notice, phase);
                        this.Update_ViewModel_HasProblem(obj.HasProblem, phase);
                        this.Update_ViewModel_Problem(obj.Problem, phase);
                        this.Update_ViewModel_IsProblemQuiet(obj.IsProblemQuiet, phase);
                        this.Update_ViewModel_IsMethods(obj.IsMethods, phase);
                        this.Update_ViewModel_IsEmail(obj.IsEmail, phase);
                        this.Update_ViewModel_IsCode(obj.IsCode, phase);
                    }
                    // Text and the Busy actions are pushed only on full updates. Replacing the
                    // Text object or an action later takes a call to Update before the controls
                    // show it.
                    if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_ViewModel_Text(obj.Text, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_ViewModel_IsWorking(obj.IsWorking, phase);
                        this.Update_ViewModel_Code(obj.Code, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_ViewModel_Verify(obj.Verify, phase);
                        this.Update_ViewModel_Resend(obj.Resend, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_ViewModel_ResendTitle(obj.ResendTitle, phase);
                        this.Update_ViewModel_IsIdle(obj.IsIdle, phase);
                        this.Update_ViewModel_Email(obj.Email, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_ViewModel_SendCode(obj.SendCode, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_ViewModel_IsWaitingForProvider(obj.IsWaitingForProvider, phase);
                        this.Update_ViewModel_IsFinishingGoogle(obj.IsFinishingGoogle, phase);
                        this.Update_ViewModel_IsFinishingApple(obj.IsFinishingApple, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_ViewModel_Retry(obj.Retry, phase);
                    }
                    if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                    {
                        this.Update_ViewModel_CanRetry(obj.CanRetry, phase);
                        this.Update_ViewModel_Title(obj.Title, phase);
                        this.Update_ViewModel_Message(obj.Message, phase);
                    }
                }

            }
            private void Update_ViewModel_HasNotice(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj3, obj);
                }
            }
            private void Update_ViewModel_Notice(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj3, obj, null);
                }
            }
            private void Update_ViewModel_HasProblem(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj4, obj);
                }
            }
            private void Update_ViewModel_Problem(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj4, obj, null);
                }
            }
            private void Update_ViewModel_IsProblemQuiet(bool obj, int phase)
            {
                // Does not write the severity directly. It queues SeverityOf, so a change here and
                // a full update together still compute it once.
                this.Update_ObdaRix_Presentation_SignInView_M_SeverityOf_1261035656(phase);
            }
            private void Update_ObdaRix_Presentation_SignInView_M_SeverityOf_1261035656(int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // Assigning by key rather than adding means a second request in the same pass
                    // replaces the first instead of throwing.
                    PendingFunctionBindings["ObdaRix_Presentation_SignInView_M_SeverityOf_1261035656"]= Invoke_ObdaRix_Presentation_SignInView_M_SeverityOf_1261035656;
                }
            }
            private void Update_ViewModel_IsMethods(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // True shows the method buttons and false collapses them. The email and code
                    // panels follow the same rule, so which panel is visible depends only on these
                    // flags.
                    this.Update_ViewModel_IsMethods_Cast_IsMethods_To_Visibility(obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
                }
            }
            private void Update_ViewModel_IsMethods_Cast_IsMethods_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj5, obj);
                }
            }
            private void Update_ViewModel_IsEmail(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.Update_ViewModel_IsEmail_Cast_IsEmail_To_Visibility(obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
                }
            }
            private void Update_ViewModel_IsEmail_Cast_IsEmail_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj6, obj);
                }
            }
            private void Update_ViewModel_IsCode(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.Update_ViewModel_IsCode_Cast_IsCode_To_Visibility(obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
                }
            }
            private void Update_ViewModel_IsCode_Cast_IsCode_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj7, obj);
                }
            }
            private void Update_ViewModel_Text(global::ObdaRix.Text.AccountText obj, int phase)
            {
                // A null Text object leaves every label, placeholder and button caption at
                // whatever it held before.
                if (obj != null)
                {
                    if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                    {
                        this.Update_ViewModel_Text_CodeLabel(obj.CodeLabel, phase);
                        this.Update_ViewModel_Text_CodePlaceholder(obj.CodePlaceholder, phase);
                        this.Update_ViewModel_Text_Continue(obj.Continue, phase);
                        this.Update_ViewModel_Text_DifferentEmail(obj.DifferentEmail, phase);
                        this.Update_ViewModel_Text_EmailLabel(obj.EmailLabel, phase);
                        this.Update_ViewModel_Text_EmailPlaceholder(obj.EmailPlaceholder, phase);
                        this.Update_ViewModel_Text_SendCode(obj.SendCode, phase);
                        this.Update_ViewModel_Text_OtherOptions(obj.OtherOptions, phase);
                        this.Update_ViewModel_Text_Or(obj.Or, phase);
                        this.Update_ViewModel_Text_ContinueWithEmail(obj.ContinueWithEmail, phase);
                        this.Update_ViewModel_Text_AlreadyPurchasedHint(obj.AlreadyPurchasedHint, phase);
                        this.Update_ViewModel_Text_ContinueInBrowser(obj.ContinueInBrowser, phase);
                        this.Update_ViewModel_Text_Cancel(obj.Cancel, phase);
                        this.Update_ViewModel_Text_ContinueWithGoogle(obj.ContinueWithGoogle, phase);
                        this.Update_ViewModel_Text_ContinueWithApple(obj.ContinueWithApple, phase);
                        this.Update_ViewModel_Text_TryAgain(obj.TryAgain, phase);
                    }
                }

            }
            private void Update_ViewModel_Text_CodeLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Header(obj8, obj, null);
                }
            }
            private void Update_ViewModel_IsWorking(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // Both the code box and the email box become read-only while working. They are
                    // read-only rather than disabled, so their text stays selectable.
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_IsReadOnly(obj8, obj);
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_IsReadOnly(obj12, obj);
                }
            }
            private void Update_ObdaRix_Presentation_SignInViewModel_CodeLength(int obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    // Sets the code box's MaxLength, limiting typed input to that many characters.
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_MaxLength(obj8, obj);
                }
            }
            private void Update_ViewModel_Text_CodePlaceholder(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_PlaceholderText(obj8, obj, null);
                }
            }
            private void Update_ViewModel_Code(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(obj8, obj, null);
                }
            }
            private void Update_ViewModel_Verify(global::ObdaRix.Presentation.BusyAction obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_ObdaRix_Presentation_BusyButton_Action(obj9, obj, null);
                }
            }
            private void Update_ViewModel_Text_Continue(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_ObdaRix_Presentation_BusyButton_Text(obj9, obj, null);
                }
            }
            private void Update_ViewModel_Resend(global::ObdaRix.Presentation.BusyAction obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_ObdaRix_Presentation_BusyButton_Action(obj10, obj, null);
                }
            }
            private void Update_ViewModel_ResendTitle(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_ObdaRix_Presentation_BusyButton_Text(obj10, obj, null);
                }
            }
            private void Update_ViewModel_Text_DifferentEmail(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj11, obj, null);
                }
            }
            private void Update_ViewModel_IsIdle(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // IsIdle enables the two link buttons and the three sign-in method buttons.
                    // The Busy buttons and the provider Cancel button are not tied to it, so
                    // Cancel still works while waiting.
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj11, obj);
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj14, obj);
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj15, obj);
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj16, obj);
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Control_IsEnabled(obj18, obj);
                }
            }
            private void Update_ViewModel_Text_EmailLabel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Header(obj12, obj, null);
                }
            }
            private void Update_ViewModel_Text_EmailPlaceholder(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_PlaceholderText(obj12, obj, null);
                }
            }
            private void Update_ViewModel_Email(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(obj12, obj, null);
                }
            }
            private void Update_ViewModel_SendCode(global::ObdaRix.Presentation.BusyAction obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_ObdaRix_Presentation_BusyButton_Action(obj13, obj, null);
                }
            }
            private void Update_ViewModel_Text_SendCode(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_ObdaRix_Presentation_BusyButton_Text(obj13, obj, null);
                }
            }
            private void Update_ViewModel_Text_OtherOptions(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj14, obj, null);
                }
            }
            private void Update_ViewModel_Text_Or(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj17, obj, null);
                }
            }
            private void Update_ViewModel_Text_ContinueWithEmail(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj18, obj, null);
                }
            }
            private void Update_ViewModel_IsWaitingForProvider(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.Update_ViewModel_IsWaitingForProvider_Cast_IsWaitingForProvider_To_Visibility(obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
                }
            }
            private void Update_ViewModel_IsWaitingForProvider_Cast_IsWaitingForProvider_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj19, obj);
                }
            }
            private void Update_ViewModel_Text_AlreadyPurchasedHint(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj20, obj, null);
                }
            }
            private void Update_ViewModel_Text_ContinueInBrowser(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj21, obj, null);
                }
            }
            private void Update_ViewModel_Text_Cancel(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj22, obj, null);
                }
            }
            private void Update_ViewModel_IsFinishingGoogle(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The ring's visibility and its spinning both follow the same flag, so it is
                    // never visible while stopped or spinning while hidden.
                    this.Update_ViewModel_IsFinishingGoogle_Cast_IsFinishingGoogle_To_Visibility(obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
                }
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj23, obj);
                }
            }
            private void Update_ViewModel_IsFinishingGoogle_Cast_IsFinishingGoogle_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj23, obj);
                }
            }
            private void Update_ViewModel_Text_ContinueWithGoogle(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj24, obj, null);
                }
            }
            private void Update_ViewModel_IsFinishingApple(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    this.Update_ViewModel_IsFinishingApple_Cast_IsFinishingApple_To_Visibility(obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
                }
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj25, obj);
                }
            }
            private void Update_ViewModel_IsFinishingApple_Cast_IsFinishingApple_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj25, obj);
                }
            }
            private void Update_ViewModel_Text_ContinueWithApple(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj26, obj, null);
                }
            }
            private void Update_ViewModel_Retry(global::ObdaRix.Presentation.BusyAction obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_ObdaRix_Presentation_BusyButton_Action(obj27, obj, null);
                }
            }
            private void Update_ViewModel_Text_TryAgain(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_ObdaRix_Presentation_BusyButton_Text(obj27, obj, null);
                }
            }
            private void Update_ViewModel_CanRetry(bool obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    // The retry button sits inside the problem bar. It shows only when CanRetry is
                    // true, whether or not the bar is open.
                    this.Update_ViewModel_CanRetry_Cast_CanRetry_To_Visibility(obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
                }
            }
            private void Update_ViewModel_CanRetry_Cast_CanRetry_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj27, obj);
                }
            }
            private void Update_ViewModel_Title(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj28, obj, null);
                }
            }
            private void Update_ViewModel_Message(string obj, int phase)
            {
                if((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    SignInView.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj29, obj, null);
                }
            }
            // Update the TwoWay bindings.
            private void UpdateTwoWay_8_Text()
            {
                // Writes back only after the first full update. This keeps the initial push of
                // Code into the box from being echoed back to the view model.
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            // Every change to the box's Text, including one just pushed from the
                            // view model, sets Code again. The view model's setter therefore sees
                            // its own value come back.
                            this.dataRoot.ViewModel.Code = (string) this.obj8.Text;
                        }
                    }
                }
            }
            // Update the TwoWay bindings.
            private void UpdateTwoWay_12_Text()
            {
                if (this.initialized)
                {
                    if (this.dataRoot != null)
                    {
                        if (this.dataRoot.ViewModel != null)
                        {
                            // The same echo applies to Email.
                            this.dataRoot.ViewModel.Email = (string) this.obj12.Text;
                        }
                    }
                }
            }

            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            private class SignInView_obj1_BindingsTracking
            {
                /// <summary>
                /// Held weakly so that a view model that outlives this view does not keep the
                /// bindings alive through its event subscription.
                /// </summary>
                global::System.WeakReference<SignInView_obj1_Bindings> weakRefToBindingObj;

                public SignInView_obj1_BindingsTracking(SignInView_obj1_Bindings obj)
                {
                    weakRefToBindingObj = new global::System.WeakReference<SignInView_obj1_Bindings>(obj);
                }

                public SignInView_obj1_Bindings TryGetBindingObject()
                {
                    SignInView_obj1_Bindings bindingObject = null;
                    if (weakRefToBindingObj != null)
                    {
                        weakRefToBindingObj.TryGetTarget(out bindingObject);
                        // Once the bindings object has been collected, the tracker drops its
                        // reference and unsubscribes. After that, events from the view model stop
                        // reaching it.
                        if (bindingObject == null)
                        {
                            weakRefToBindingObj = null;
                            ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }

                public void ReleaseAllListeners()
                {
                    UpdateChildListeners_ViewModel(null);
                }

                /// <summary>
                /// Runs on whatever thread raises PropertyChanged and writes straight to the
                /// controls. The view model has to raise its events on the UI thread.
                /// </summary>
                public void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    SignInView_obj1_Bindings obj = this.TryGetBindingObject();
                    if (obj != null)
                    {
                        string propName = e.PropertyName;
                        global::ObdaRix.Presentation.SignInViewModel objConverted = sender as global::ObdaRix.Presentation.SignInViewModel;
                        // A null or empty property name means that everything changed, so every
                        // notifiable value is refreshed. Text, actions and CodeLength are still
                        // not refreshed, since they are only pushed on full updates.
                        if (string.IsNullOrEmpty(propName))
                        {
                            if (objConverted != null)
                            {
                                obj.Update_ViewModel_HasNotice(objConverted.HasNotice, DATA_CHANGED);
                                obj.Update_ViewModel_Notice(objConverted.Notice, DATA_CHANGED);
                                obj.Update_ViewModel_HasProblem(objConverted.HasProblem, DATA_CHANGED);
                                obj.Update_ViewModel_Problem(objConverted.Problem, DATA_CHANGED);
                                obj.Update_ViewModel_IsProblemQuiet(objConverted.IsProblemQuiet, DATA_CHANGED);
                                obj.Update_ViewModel_IsMethods(objConverted.IsMethods, DATA_CHANGED);
                                obj.Update_ViewModel_IsEmail(objConverted.IsEmail, DATA_CHANGED);
                                obj.Update_ViewModel_IsCode(objConverted.IsCode, DATA_CHANGED);
                                obj.Update_ViewModel_IsWorking(objConverted.IsWorking, DATA_CHANGED);
                                obj.Update_ViewModel_Code(objConverted.Code, DATA_CHANGED);
                                obj.Update_ViewModel_ResendTitle(objConverted.ResendTitle, DATA_CHANGED);
                                obj.Update_ViewModel_IsIdle(objConverted.IsIdle, DATA_CHANGED);
                                obj.Update_ViewModel_Email(objConverted.Email, DATA_CHANGED);
                                obj.Update_ViewModel_IsWaitingForProvider(objConverted.IsWaitingForProvider, DATA_CHANGED);
                                obj.Update_ViewModel_IsFinishingGoogle(objConverted.IsFinishingGoogle, DATA_CHANGED);
                                obj.Update_ViewModel_IsFinishingApple(objConverted.IsFinishingApple, DATA_CHANGED);
                                obj.Update_ViewModel_CanRetry(objConverted.CanRetry, DATA_CHANGED);
                                obj.Update_ViewModel_Title(objConverted.Title, DATA_CHANGED);
                                obj.Update_ViewModel_Message(objConverted.Message, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            // Names are matched exactly, as written. A name not listed here, such
                            // as Text or an action, is ignored.
                            switch (propName)
                            {
                                case "HasNotice":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_HasNotice(objConverted.HasNotice, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "Notice":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_Notice(objConverted.Notice, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "HasProblem":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_HasProblem(objConverted.HasProblem, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "Problem":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_Problem(objConverted.Problem, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "IsProblemQuiet":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_IsProblemQuiet(objConverted.IsProblemQuiet, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "IsMethods":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_IsMethods(objConverted.IsMethods, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "IsEmail":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_IsEmail(objConverted.IsEmail, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "IsCode":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_IsCode(objConverted.IsCode, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "IsWorking":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_IsWorking(objConverted.IsWorking, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "Code":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_Code(objConverted.Code, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "ResendTitle":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_ResendTitle(objConverted.ResendTitle, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "IsIdle":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_IsIdle(objConverted.IsIdle, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "Email":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_Email(objConverted.Email, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "IsWaitingForProvider":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_IsWaitingForProvider(objConverted.IsWaitingForProvider, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "IsFinishingGoogle":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_IsFinishingGoogle(objConverted.IsFinishingGoogle, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "IsFinishingApple":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_IsFinishingApple(objConverted.IsFinishingApple, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "CanRetry":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_CanRetry(objConverted.CanRetry, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "Title":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_Title(objConverted.Title, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                case "Message":
                                    {
                                        if (objConverted != null)
                                        {
                                            obj.Update_ViewModel_Message(objConverted.Message, DATA_CHANGED);
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Runs even for ignored names, so that a queued severity update is always
                        // computed.
                        obj.CompleteUpdate(DATA_CHANGED);
                    }
                }

                public void UpdateChildListeners_ViewModel(global::ObdaRix.Presentation.SignInViewModel obj)
                {
                    // Rewires only when the instance changes, so calling Update repeatedly with
                    // the same view model never adds a second subscription.
                    if (obj != cache_ViewModel)
                    {
                        if (cache_ViewModel != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged) cache_ViewModel).PropertyChanged -= PropertyChanged_ViewModel;
                            cache_ViewModel = null;
                        }
                        if (obj != null)
                        {
                            cache_ViewModel = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged) obj).PropertyChanged += PropertyChanged_ViewModel;
                        }
                    }
                }

                private global::ObdaRix.Presentation.SignInViewModel cache_ViewModel = null;
                public void RegisterTwoWayListener_8(global::Microsoft.UI.Xaml.Controls.TextBox sourceObject)
                {
                    // The callback goes through the weak tracker too, so the text box does not
                    // keep the bindings object alive.
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.TextBox.TextProperty, (sender, prop) =>
                    {
                        SignInView_obj1_Bindings obj = this.TryGetBindingObject();
                        if (obj != null)
                        {
                            obj.UpdateTwoWay_8_Text();
                        }
                    });
                }
                public void RegisterTwoWayListener_12(global::Microsoft.UI.Xaml.Controls.TextBox sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.TextBox.TextProperty, (sender, prop) =>
                    {
                        SignInView_obj1_Bindings obj = this.TryGetBindingObject();
                        if (obj != null)
                        {
                            obj.UpdateTwoWay_12_Text();
                        }
                    });
                }
            };

            private delegate void InvokeFunctionDelegate(int phase);

        }
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        private interface ISignInView_Bindings
        {
            void Initialize();
            void Update();
            void StopTracking();
            void DisconnectUnloadedObject(int connectionId);
        }
        private interface ISignInView_BindingsScopeConnector
        {
            global::System.WeakReference Parent
            {
                get; 
                set;
            }
            bool ContainsElement(int connectionId);
            void RegisterForElementConnection(int connectionId, global::Microsoft.UI.Xaml.Markup.IComponentConnector connector);
        }
#endif
    }
#if false // made by the XAML compiler
    partial class SignInView : global::Microsoft.UI.Xaml.Controls.UserControl, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel Heading; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        private bool _contentLoaded;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        private ISignInView_Bindings Bindings;
    } // End class
#endif
}
