/*
 * Tracks whether the machine can reach the internet and exposes it as the bindable Connection
 * flag, with the control serving as its own DataContext. At construction a background HTTP request
 * sets the first value, then operating-system network-availability events update it and show a
 * message box on each change. Connection raises PropertyChanged only when its value actually
 * differs.
 */
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows.Controls;



namespace Lantavia.UI.Views.MainWindow;

public partial class InternetView : UserControl, INotifyPropertyChanged
{
    
    private bool _connection;
    public bool Connection
    {
        get => _connection;
        set
        {
            if (_connection != value)
            {
                _connection = value;
                OnPropertyChanged(nameof(Connection));
            }
        }
    }

    public InternetView()
    {
        InitializeComponent();
        DataContext = this;
       

        CheckInternetConnection();
        // The initial check runs asynchronously, so this event may set Connection before that
        // check completes.
        NetworkChange.NetworkAvailabilityChanged += NetworkAvailabilityChanged;
    }

    private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
    {
        
        if (e.IsAvailable)
        {
            
            System.Windows.MessageBox.Show("اینترنت وصل شد");
            UpdateConnection(true);
            
        }
        else
        {
            
            System.Windows.MessageBox.Show("اینترنت قطع شد");
            UpdateConnection(false);
            
        }
    }

    private void UpdateConnection(bool isConnected)
    {
        Connection = isConnected;
    }

    public bool IsInternetAvailable()
    {
        try
        {
            using var client = new System.Net.WebClient();
            // Success only needs the response stream to open; it is disposed unread, and any
            // exception counts as offline.
            using var stream = client.OpenRead("http://www.google.com");
            return true;
        }
        catch
        {
            return false;
        }
    }

    private async void CheckInternetConnection()
    {
        // Runs the blocking request off the calling thread, then resumes on the captured context
        // to set Connection.
        if (await System.Threading.Tasks.Task.Run(() => IsInternetAvailable()))
        {
            UpdateConnection(true);
            
        }
        else
        {
            UpdateConnection(false);
           
        }
    }
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
