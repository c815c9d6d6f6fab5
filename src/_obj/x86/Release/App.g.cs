#pragma warning disable 1591

namespace RealtimeStockReader {
    public partial class App : System.Windows.Application {
        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;

            #line 4 "..\..\App.xaml"
            this.StartupUri = new System.Uri("StockReaderApplication.xaml", System.UriKind.Relative);

            #line default
            #line hidden
            System.Uri resourceLocater = new System.Uri("/RealtimeStockReader;component/app.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\App.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.STAThreadAttribute()]
        public static void Main() {
            RealtimeStockReader.App app = new RealtimeStockReader.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore 1591
