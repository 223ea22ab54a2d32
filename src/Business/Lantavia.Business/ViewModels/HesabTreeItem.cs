/*
 * A bindable tree node for the account tree: it copies fields from a Hesab, raises PropertyChanged
 * from each setter of those fields, and links to its Parent and Children to form the hierarchy.
 * The three commands do no work of their own; each raises OnRequestAddChild, OnRequestEdit or
 * OnRequestDelete with this item, so whoever subscribes to those events carries out the action.
 * Only the constructor that takes just a Hesab copies the model's values and makes Edit and Delete
 * depend on CanEditOrDelete. Parent, Children, IsRootGroup, HesabRef and the group properties are
 * plain auto-properties that raise no change notification.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Interfaces.Services;
using Lantavia.UI.Helper;


namespace Lantavia.Core.Models.UI
{
    public class HesabTreeItem : INotifyPropertyChanged
    {
        private int _id;
        private string _code;
        private string _title;
        private HesabLevel _level;
        private bool _canPost;
        private bool _isActive;
        private MahiyatHesab? _mahiyatHesab;
        private TafsilFloatingRequirement _tafsilFloatingRequirement;

        /// <summary>
        /// Set only by the constructor that also takes a service; the other two constructors leave
        /// it null.
        /// </summary>
        private readonly IHesabService _hesabService;

        public int Id
        {
            get => _id;
            // Raises the change event on every assignment, even when the new value equals the old
            // one.
            set
            {
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public string Code
        {
            get => _code;
            set
            {
                _code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public HesabLevel Level
        {
            get => _level;
            set
            {
                _level = value;
                OnPropertyChanged(nameof(Level));
            }
        }

        public bool CanPost
        {
            get => _canPost;
            set
            {
                _canPost = value;
                OnPropertyChanged(nameof(CanPost));
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public MahiyatHesab? MahiyatHesab
        {
            get => _mahiyatHesab;
            set
            {
                _mahiyatHesab = value;
                OnPropertyChanged(nameof(MahiyatHesab));
            }
        }

        public TafsilFloatingRequirement TafsilFloatingRequirement
        {
            get => _tafsilFloatingRequirement;
            set
            {
                _tafsilFloatingRequirement = value;
                OnPropertyChanged(nameof(TafsilFloatingRequirement));
            }
        }

        // --- روابط مدل ---
        public HesabTreeItem Parent { get; set; }

        /// <summary>
        /// Read by CanEditOrDelete: true disables Edit and Delete on items built by the Hesab-only
        /// constructor.
        /// </summary>
        public bool IsRootGroup { get; set; } // برای گروه‌های ثابت سیستمی

        /// <summary>
        /// Starts as an empty collection on every instance, so children can be added without a null
        /// check; the setter allows replacing the whole collection.
        /// </summary>
        public ObservableCollection<HesabTreeItem> Children { get; set; } = new ObservableCollection<HesabTreeItem>();

        public Hesab HesabRef { get; set; } // ارجاع به Hesab اصلی

        // --- گروه حسابداری ---

        public int? AccountGroupId { get; set; }
        public AccountGroup AccountGroup { get; set; }

        // --- کامندهای UI ---
        public ICommand AddChildCommand { get; }
        public ICommand EditCommand { get; }
        public ICommand DeleteCommand { get; }

        // --- سازنده کامل ---
        public HesabTreeItem(Hesab hesab, IHesabService hesabService)
        {

            // Only the model reference and the service are stored; Id, Code, Title and the other
            // notified fields stay at their defaults until something sets them.
            HesabRef = hesab;
            _hesabService = hesabService;

            this.AddChildCommand = new RelayCommand<HesabTreeItem>(AddChild);
            this.EditCommand = new RelayCommand<HesabTreeItem>(Edit);
            this.DeleteCommand = new RelayCommand<HesabTreeItem>(Delete);
        }

        // --- سازنده مبتنی بر Model ---
        public HesabTreeItem(Hesab hesab)
        {
            // A null model is rejected before any field is copied.
            HesabRef = hesab ?? throw new ArgumentNullException(nameof(hesab));

            this.Id = hesab.Id;
            this.Title = hesab.Title;
            this.Code = hesab.Code;
            this.Level = hesab.Level;
            this.CanPost = hesab.CanPost;
            this.IsActive = hesab.IsActive;
            this.AccountGroupId = hesab.AccountGroupId;
            this.AccountGroup = hesab.AccountGroup;
            this.MahiyatHesab = hesab.Mahiyat;
            this.TafsilFloatingRequirement = hesab.TafsilFloatingRequirement;

            // دستورات رابط UI
            this.AddChildCommand = new RelayCommand<HesabTreeItem>(AddChild);
            // Edit and Delete get CanEditOrDelete as their can-execute check, but AddChild does
            // not, so a root group can still receive children.
            this.EditCommand = new RelayCommand<HesabTreeItem>(Edit, CanEditOrDelete);
            this.DeleteCommand = new RelayCommand<HesabTreeItem>(Delete, CanEditOrDelete);
        }

        // سازنده پیش‌فرض خالی برای DataGrid/TreeView
        public HesabTreeItem()
        {
            // This form leaves HesabRef null and builds Edit and Delete without the
            // CanEditOrDelete check.
            this.AddChildCommand = new RelayCommand<HesabTreeItem>(AddChild);
            this.EditCommand = new RelayCommand<HesabTreeItem>(Edit);
            this.DeleteCommand = new RelayCommand<HesabTreeItem>(Delete);
        }

        // --- تغییرات پراپرتی ---
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop)); }

        /// <summary>
        /// The command parameter is ignored; the event always carries this item, and nothing
        /// happens when no handler is attached.
        /// </summary>
        private void AddChild(object parameter) { OnRequestAddChild?.Invoke(this); }

        private void Edit(object parameter) { OnRequestEdit?.Invoke(this); }

        private void Delete(object parameter) { OnRequestDelete?.Invoke(this); }

        // --- رویدادهای ارتباطی با UI ---
        public event Action<HesabTreeItem> OnRequestAddChild;
        public event Action<HesabTreeItem> OnRequestEdit;
        public event Action<HesabTreeItem> OnRequestDelete;

        /// <summary>
        /// The parameter is ignored; the result depends only on this item's IsRootGroup.
        /// </summary>
        private bool CanEditOrDelete(object parameter)
        {
            return !IsRootGroup;
        }
    }
}
