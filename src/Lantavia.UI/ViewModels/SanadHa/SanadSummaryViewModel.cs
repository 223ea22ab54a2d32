/*
 * Holds totals for a set of sanads: CalculateSummary sets the count, debit and credit sums and
 * their difference, and CloseCommand closes the window passed to it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;

namespace Lantavia.UI.ViewModels.SanadHa
{
    public class SanadSummaryViewModel : ViewModelBase
    {
        private int _totalSanads;
        public int TotalSanads
        {
            get => _totalSanads;
            set => SetProperty(ref _totalSanads, value);
        }

        private decimal _totalBedehkar;
        public decimal TotalBedehkar
        {
            get => _totalBedehkar;
            set => SetProperty(ref _totalBedehkar, value);
        }

        private decimal _totalBestankar;
        public decimal TotalBestankar
        {
            get => _totalBestankar;
            set => SetProperty(ref _totalBestankar, value);
        }

        private decimal _ekhtelaf;
        public decimal Ekhtelaf
        {
            get => _ekhtelaf;
            set => SetProperty(ref _ekhtelaf, value);
        }

        public System.Windows.Input.ICommand CloseCommand { get; }

        public SanadSummaryViewModel()
        {
            // The window to close arrives as the command parameter; CloseWindow ignores a null.
            CloseCommand = new RelayCommand<Window>(CloseWindow);
        }

        private void CloseWindow(Window window)
        {
            window?.Close();
        }

        public void CalculateSummary(IEnumerable<Sanad> sanads)
        {
            // A null sequence leaves the previous totals in place, while an empty one sets all
            // four to zero.
            if (sanads == null) return;

            TotalSanads = sanads.Count();
            TotalBedehkar = sanads.Sum(s => s.JamBedehkar);
            TotalBestankar = sanads.Sum(s => s.JamBestankar);
            // For example, debits of 500 and credits of 300 give 200; a negative result means
            // credits exceed debits.
            Ekhtelaf = TotalBedehkar - TotalBestankar;
        }
    }
}
