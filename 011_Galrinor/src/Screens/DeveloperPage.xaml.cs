/*
 * Builds a developer menu page in code: a phone or handheld navigation bar sits above a scrolling
 * list of rows, and each row pairs a styled button with a translated label, followed by a
 * separator line. The constructor builds the views first, then sets a view model. That view
 * model's MenuCommand turns a button's string parameter into an integer and passes it to
 * MenuCommand, which logs the tap and pushes the matching settings page. Row visibility comes from
 * view-model layout flags and from boolean strings in gConfigHandler.DevelopMenus, matched by
 * position.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Plugin.Galrinor;
using Galrinor.Shared;

namespace Galrinor.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeveloperPage : ContentPageBase
    {
        private StackLayout stackLayout;
        private ScrollView scroller;
        /// <summary>
        /// Each button is numbered by the command it sends, and there is no button for command 3.
        /// </summary>
        private Galrinor.Controls.ButtonBase btnMenu0;
        private Galrinor.Controls.ButtonBase btnMenu1;
        private Galrinor.Controls.ButtonBase btnMenu2;
        private Galrinor.Controls.ButtonBase btnMenu4;
        private Galrinor.Controls.ButtonBase btnMenu5;
        private Galrinor.Controls.ButtonBase btnMenu6;
        private Galrinor.Controls.ButtonBase btnMenu7;
        private Galrinor.Controls.ButtonBase btnMenu8;
        private Galrinor.Controls.ButtonBase btnMenu9;
        private Galrinor.Controls.ButtonBase btnMenu10;

        public DeveloperPage()
            : base(ContentPageBase.TransitionType.Modal)
        {
            // InitializeComponent must run first, because the loop below reads the button fields
            // it assigns and stackLayout's children. The row bindings made there only take values
            // once BindingContext is set on the next line.
            InitializeComponent();
            // The rows bind MenuCommand and the layout flags.
            BindingContext = new DeveloperPageViewModel { MenuCommand = new Command<string>(key => MenuCommand(Convert.ToInt32(key))) };
        
            // 端末管理のセットメニュー有無
            Galrinor.Controls.ButtonBase[] theMenuList = { btnMenu0, btnMenu1, btnMenu2, null, btnMenu4, btnMenu5, btnMenu6, btnMenu7, btnMenu8, btnMenu9, btnMenu10 };

            bool haveMenu = false;
            double maxHeight = 0;

            string[] theDevelopMenus = gConfigHandler.DevelopMenus;
            // The array index equals the command number, so the null in slot 3 keeps later buttons
            // aligned with their DevelopMenus entries; for example, btnMenu7 reads
            // DevelopMenus[7].
            for (int i = 0; i < theMenuList.Length; i++)
            {
                // メニューがない
                if (theMenuList[i] == null)
                {
                    continue;
                }

                bool visible = true;
                if (i < theDevelopMenus.Length)
                {
                    // bool.Parse accepts only "true" or "false" in any letter case, with
                    // surrounding whitespace allowed, and throws FormatException for anything
                    // else, including null.
                    visible = bool.Parse(theDevelopMenus[i]);
                }
                else
                {
                    // 設定が取れない場合削除
                    theMenuList[i].IsVisible = false;
                    // A short DevelopMenus array hides every button past its end; an empty array
                    // hides them all and leaves haveMenu false.
                    continue;
                }
                // A visible entry leaves the button's IsVisible as it was and only updates
                // maxHeight with its full vertical size. For example, HeightRequest 50, padding
                // 5+5 and margin 2+2 give 64.
                if (visible)
                {
                    haveMenu=true;
                    if (maxHeight < theMenuList[i].HeightRequest + theMenuList[i].Padding.VerticalThickness + theMenuList[i].Margin.VerticalThickness)
                    {
                        maxHeight = theMenuList[i].HeightRequest + theMenuList[i].Padding.VerticalThickness + theMenuList[i].Margin.VerticalThickness;
                    }
                }
                else
                {
                    theMenuList[i].IsVisible = visible;
                }
            }

            double cnt = (double)stackLayout.Children.Count - 3; // 固定部品3つ
            cnt = haveMenu?cnt - 2 : cnt - 1; //  メニューなし文かを引く

            double height = (maxHeight * 2) * cnt + (stackLayout.Spacing * cnt + 1) + 20 + 20; // wenu * 2 + Spacing * 区切り線数 + (メニュー数 + 1)
                                                                                              // 20はパディング縦
                                                                                              // NavigationBarを除いて高さ計算しているのでマージンとして20は貰う
        }

        private void InitializeComponent()
        {
            OnIdiom<double> theMenuHeight = new OnIdiom<double>();
            theMenuHeight.Phone = 59d;
            theMenuHeight.Tablet = 124d;
            Resources = new ResourceDictionary();
            Resources.Add("menuHeight", theMenuHeight);

            SetValue(BackgroundColorProperty, GetStaticResource("NavigationBar_BackgroundColor"));

            stackLayout = new StackLayout();
            stackLayout.SetValue(BackgroundColorProperty, GetStaticResource("BackgroundColor_Default"));

            // スマホ用ナビゲーションバー
            Galrinor.Controls.NavigationBarForPhone theNavigationBarForPhone = new Galrinor.Controls.NavigationBarForPhone();
            theNavigationBarForPhone.FavoriteIsVisible = false;
            theNavigationBarForPhone.SetBinding(IsVisibleProperty, new Binding("IsSmaphoLayout"));
            stackLayout.Children.Add(theNavigationBarForPhone);

            // ハンディ用ナビゲーションバー
            Galrinor.Controls.NavigationBar theNavigationBar = new Galrinor.Controls.NavigationBar();
            theNavigationBar.ConnectionStatusIsVisible = false;
            theNavigationBar.SetBinding(IsVisibleProperty, new Binding("IsHandyLayout"));
            stackLayout.Children.Add(theNavigationBar);

            scroller = new ScrollView();
            scroller.Orientation = ScrollOrientation.Vertical;
            scroller.VerticalOptions = LayoutOptions.FillAndExpand;

            StackLayout theMenuLayout = new StackLayout();
            theMenuLayout.SetValue(BackgroundColorProperty, GetStaticResource("BackgroundColor_Default"));

            btnMenu0 = new Galrinor.Controls.ButtonBase();
            theMenuLayout.Children.Add(CreateMenuRow(btnMenu0, "0", "AudioSettingPage_Title", null));
            theMenuLayout.Children.Add(CreateHorizontalLine());

            btnMenu1 = new Galrinor.Controls.ButtonBase();
            theMenuLayout.Children.Add(CreateMenuRow(btnMenu1, "1", "DeveloperPage_AgingTest", null));
            theMenuLayout.Children.Add(CreateHorizontalLine());

            btnMenu2 = new Galrinor.Controls.ButtonBase();
            theMenuLayout.Children.Add(CreateMenuRow(btnMenu2, "2", "DeveloperPage_MLoca", null));
            theMenuLayout.Children.Add(CreateHorizontalLine());

            btnMenu4 = new Galrinor.Controls.ButtonBase();
            theMenuLayout.Children.Add(CreateMenuRow(btnMenu4, "4", "DeveloperPage_DeviceOwner", "IsHandyLayout"));
            theMenuLayout.Children.Add(CreateHorizontalLine());

            btnMenu5 = new Galrinor.Controls.ButtonBase();
            theMenuLayout.Children.Add(CreateMenuRow(btnMenu5, "5", "DeveloperPage_AutoUpdate", "IsHandyLayout"));
            theMenuLayout.Children.Add(CreateHorizontalLine());

            btnMenu6 = new Galrinor.Controls.ButtonBase();
            theMenuLayout.Children.Add(CreateMenuRow(btnMenu6, "6", "DeveloperPage_KeepaliveInterval", "IsHandyLayout"));
            theMenuLayout.Children.Add(CreateHorizontalLine());

            btnMenu7 = new Galrinor.Controls.ButtonBase();
            theMenuLayout.Children.Add(CreateMenuRow(btnMenu7, "7", "DeveloperPage_PttDelay", "IsHandyLayout"));
            theMenuLayout.Children.Add(CreateHorizontalLine());

            btnMenu8 = new Galrinor.Controls.ButtonBase();
            theMenuLayout.Children.Add(CreateMenuRow(btnMenu8, "8", "DeveloperPage_BatteryInfo", "IsHandyLayout"));
            theMenuLayout.Children.Add(CreateHorizontalLine());

            btnMenu9 = new Galrinor.Controls.ButtonBase();
            theMenuLayout.Children.Add(CreateMenuRow(btnMenu9, "9", "DeveloperPage_FlushLogInterval", "IsHandyLayout"));
            theMenuLayout.Children.Add(CreateHorizontalLine());

            btnMenu10 = new Galrinor.Controls.ButtonBase();
            theMenuLayout.Children.Add(CreateMenuRow(btnMenu10, "10", "DeveloperPage_KittingOption", "IsHandyHighResolution"));
            theMenuLayout.Children.Add(CreateHorizontalLine());

            scroller.Content = theMenuLayout;
            stackLayout.Children.Add(scroller);

            Content = stackLayout;
        }

        private StackLayout CreateMenuRow(Galrinor.Controls.ButtonBase button, string commandParameter, string titleKey, string visibilityPath)
        {
            StackLayout theRow = new StackLayout();
            // menuHeight is the OnIdiom resource placed in the page's own Resources. Casting it to
            // double picks the value for the current device idiom: 59 on a phone, 124 on a tablet.
            theRow.SetValue(HeightRequestProperty, (double)(OnIdiom<double>)GetStaticResource("menuHeight"));
            if (visibilityPath != null)
            {
                // Rows given a path show only while that view-model flag is true. Rows given null
                // get no visibility binding.
                theRow.SetBinding(IsVisibleProperty, new Binding(visibilityPath));
            }

            Grid theGrid = new Grid();
            theGrid.VerticalOptions = LayoutOptions.FillAndExpand;

            // Every button shares the one bound command and differs only in its parameter; for
            // example, "10" becomes 10 and opens KittingOptionPage.
            button.SetBinding(Button.CommandProperty, new Binding("MenuCommand"));
            button.SetValue(Button.CommandParameterProperty, commandParameter);
            button.SetValue(VisualElement.StyleProperty, GetStaticResource("MenuButtonStyle"));
            theGrid.Children.Add(button);

            Label theLabel = new Label();
            theLabel.SetValue(Label.TextProperty, Translate(titleKey));
            theLabel.SetValue(VisualElement.StyleProperty, GetStaticResource("NonImageMenuButtonLabelStyle"));
            // The button and the label share the grid's single cell, so the label is drawn over
            // the button.
            theGrid.Children.Add(theLabel);

            theRow.Children.Add(theGrid);
            return theRow;
        }

        private BoxView CreateHorizontalLine()
        {
            BoxView theLine = new BoxView();
            theLine.SetValue(VisualElement.StyleProperty, GetStaticResource("HorizontalLineStyle"));
            return theLine;
        }

        private object GetStaticResource(string key)
        {
            object theValue;
            // The page's own dictionary is checked before the application's, so a page key shadows
            // an application key of the same name. A key found in neither gives null.
            if (Resources != null && Resources.TryGetValue(key, out theValue))
            {
                return theValue;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out theValue))
            {
                return theValue;
            }
            return null;
        }

        private static object Translate(string key)
        {
            Galrinor.Shared.TranslateExtension theTranslate = new Galrinor.Shared.TranslateExtension();
            theTranslate.Text = key;
            return ((IMarkupExtension)theTranslate).ProvideValue(null);
        }

        private void MenuButton_Clicked(object sender, EventArgs e)
        {
            // Expects e to be a MenuButtonEvent; the as-cast gives null otherwise, and the member
            // access then throws. It ends in the same MenuCommand path as the bound command.
            int cmd = Convert.ToInt32((e as Galrinor.Controls.MenuButtonEvent).CommandParameter.ToString());
            MenuCommand(cmd);
        }

        void MenuCommand(int cmd)
        {
            Plugin.XamarinUtil.Logging.EventLogger.LogDebug("Event", "DeveloperPage:" + cmd.ToString() + "_Clicked");

            // Numbers without a case, such as 3, fall to default, so only the log entry is
            // written.
            switch (cmd)
            {
                case 0:
                    Navigation.PushAsync(new AudioSettingPage());
                    break;
                case 1:
                    // 連続稼働
                    Navigation.PushAsync(new AgingTestSettingPage());
                    break;
                case 2:
                    Navigation.PushAsync(new MLocaSettingPage());
                    break;
                case 4:
                    Navigation.PushAsync(new DeviceOwnerPage());
                    break;
                case 5:
                    Navigation.PushAsync(new UpdatePage());
                    break;
                case 6:
                    // キープアライブ予約設定
                    Navigation.PushAsync(new KeepaliveIntervalSettingPage());
                    break;
                case 7:
                    // PTT通話遅延時通知
                    Navigation.PushAsync(new PttDelayPage());
                    break;
                case 8:
                    // バッテリ情報
                    Navigation.PushAsync(new BatteryInfoPage());
                    break;
                case 9:
                    // ログ送信間隔
                    Navigation.PushAsync(new FlushLogIntervalSettingPage());
                    break;
                case 10:
                    // 起動オプション設定
                    Navigation.PushAsync(new KittingOptionPage());
                    break;
                default:
                    break;
            }
        }
    }

    public class DeveloperPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once by DeveloperPage's constructor and read by each row button's Command binding.
        /// </summary>
        public System.Windows.Input.ICommand MenuCommand { get; set; }
    }
}
