/*
 * Wraps one DestinationEntry for the editing form. The shared fields pass straight through to the
 * model, while an email, FTP or SFTP child view model holds the fields specific to that type. The
 * model's PropertyChanged notifications are relayed under the same names. On Apply, GetModel
 * builds the child's model with the shared values and a password fetched through the GetPassword
 * event, and IsValid checks it. The result is then handed, wrapped in a new view model, to the
 * Apply delegate before CloseWindow fires, while Cancel only runs the Cancel delegate and closes.
 */
using RegressionTool.Commands;
using RegressionTool.Components.Forms.DestinationManagerForms.Models;
using RegressionTool.Components.Helpers;
using System;

namespace RegressionTool.Components.Forms.DestinationManagerForms.ViewModels
{
    public class DestinationEntry_VM : NotifyPropertyChangedHelper
    {
        /// <summary>
        /// These private delegates sit behind the custom CloseWindow and GetPassword events, and
        /// both stay null until the window subscribes.
        /// </summary>
        private Action _CloseWindow;
        /// <summary>
        /// The password is supplied by the view through this callback when the model is built. If
        /// several handlers are subscribed, Invoke returns the last one's result. If none is
        /// subscribed, GetModel throws for FTP and SFTP, and ApplyMethod reports that as a failure.
        /// </summary>
        private Func<string> _GetPassword;
        private RelayCommand _ApplyCommand;
        private RelayCommand _CancelCommand;

        /// <summary>
        /// This is set by the owner and receives the validated entry wrapped in a new view model.
        /// </summary>
        public Action<DestinationEntry_VM> Apply { get; set; }

        public Action Cancel { get; set; }

        public event Action CloseWindow
        {
            add { _CloseWindow += value; }
            remove { _CloseWindow -= value; }
        }

        public event Func<string> GetPassword
        {
            add { _GetPassword += value; }
            remove { _GetPassword -= value; }
        }

        public RelayCommand ApplyCommand
        {
            get
            {
                // The command is created on first read and then reused, so bindings always see the
                // same instance.
                return _ApplyCommand ?? (_ApplyCommand = new RelayCommand(obj =>
                {
                    ApplyMethod();
                }));
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return _CancelCommand ?? (_CancelCommand = new RelayCommand(obj =>
                {
                    CancelMethod();
                }));
            }
        }

        public DestinationEntry Model { get; private set; }

        public EmailDestinationEntry_VM EmailEntry { get; private set; }

        public FtpDestinationEntry_VM FtpEntry { get; private set; }

        public SftpDestinationEntry_VM SftpEntry { get; private set; }

        public string Id => Model.Id;

        public string Description => Model.Description;

        public string UserDescription
        {
            get
            {
                return Model.UserDescription;
            }

            set
            {
                Model.UserDescription = value;
            }
        }

        public DestinationType Type
        {
            get
            {
                return Model.Type;
            }

            set
            {
                Model.Type = value;

                // The child view model for the new type is created only if it does not exist yet.
                // An existing one is kept, so switching the type back and forth keeps what was
                // typed for each type.
                switch (Type)
                {
                    case DestinationType.EMAIL:
                        if (EmailEntry == null)
                        {
                            EmailEntry = new EmailDestinationEntry_VM();
                            NotifyPropertyChanged("EmailEntry");
                        }

                        break;
                    case DestinationType.FTP:
                        if (FtpEntry == null)
                        {
                            FtpEntry = new FtpDestinationEntry_VM();
                            NotifyPropertyChanged("FtpEntry");
                        }

                        break;

                    case DestinationType.SFTP:
                        if (SftpEntry == null)
                        {
                            SftpEntry = new SftpDestinationEntry_VM();
                            NotifyPropertyChanged("SftpEntry");
                        }

                        break;
                    default: break;
                }
            }
        }

        public string Server
        {
            get
            {
                return Model.Server;
            }

            set
            {
                Model.Server = value;
            }
        }

        public bool IsDefault => Model.IsDefault;

        public string Password
        {
            get
            {
                // Email and any other type have no password here and give an empty string.
                return Type == DestinationType.FTP ? FtpEntry.Password :
                    Type == DestinationType.SFTP ? SftpEntry.Password : string.Empty;
            }
        }

        private bool _IsDetailsVisible = false;

        public bool IsDetailsVisible
        {
            get
            {
                return _IsDetailsVisible;
            }

            set
            {
                _IsDetailsVisible = value;
                NotifyPropertyChanged("IsDetailsVisible");
            }
        }

        private string _ServerHint = "SMTP Server";
        private string _DescriptionHint = "New Destination";

        public string DescriptionHint
        {
            get
            {
                return _DescriptionHint;
            }

            set
            {
                _DescriptionHint = value;
                NotifyPropertyChanged("DescriptionHint");
            }
        }

        /// <summary>
        /// An entry with no user description counts as temporary: the manager removes such entries
        /// without asking and without touching the config.
        /// </summary>
        public bool IsTemp => string.IsNullOrEmpty(UserDescription);

        public DestinationEntry_VM() : this(new DestinationEntry())
        { }

        public DestinationEntry_VM(DestinationEntry model)
        {
            Model = model;

            // Only the child that matches the model's runtime class is built here. The other
            // children stay null until the Type setter creates them.
            if (model is EmailDestinationEntry)
            {
                EmailEntry = new EmailDestinationEntry_VM(model as EmailDestinationEntry);
            }

            if (model is FtpDestinationEntry)
            {
                FtpEntry = new FtpDestinationEntry_VM(model as FtpDestinationEntry);
            }

            if (model is SftpDestinationEntry)
            {
                SftpEntry = new SftpDestinationEntry_VM(model as SftpDestinationEntry);
            }

            // Relaying under the same names keeps bindings on the pass-through properties up to
            // date when the model changes.
            Model.PropertyChanged += (s, e) =>
            {
                NotifyPropertyChanged(e.PropertyName);
            };
        }

        /// <summary>
        /// The model is cloned first, so the new view model edits a copy and the original entry is
        /// left unchanged.
        /// </summary>
        public DestinationEntry_VM Clone()
        {
            var vm = Model.Clone() as DestinationEntry;
            return new DestinationEntry_VM(vm);
        }

        public DestinationEntry GetModel()
        {
            // For FTP and SFTP, the password is set before CopyValues copies the shared values
            // from this.Model. A null from GetPassword becomes an empty string, which still goes
            // through SetPassword's encryption.
            switch (Type)
            {
                case DestinationType.FTP:
                    var ftpEntry = FtpEntry.Model;
                    ftpEntry.SetPassword(_GetPassword.Invoke() ?? string.Empty);
                    ftpEntry.CopyValues(this.Model);
                    return ftpEntry;
                case DestinationType.SFTP:
                    var sftpEntry = SftpEntry.Model;
                    sftpEntry.SetPassword(_GetPassword.Invoke() ?? string.Empty);
                    sftpEntry.CopyValues(this.Model);
                    return sftpEntry;
                case DestinationType.EMAIL:
                    var emailEntry = EmailEntry.Model;
                    emailEntry.CopyValues(this.Model);
                    return emailEntry;
                default:
                    // Any other type cannot be built, and ApplyMethod turns the exception into an
                    // error dialog.
                    throw new Exception($"SinkEntry_VM does not support selected Type '{Type.ToString()}'");
            }
        }

        private void ApplyMethod()
        {
            try
            {
                var entry = GetModel();
                var validReport = entry.IsValid();

                // A non-empty validation report is thrown as the exception message. Missing fields
                // and build errors therefore reach the user through the same catch, and the window
                // stays open.
                if (string.IsNullOrEmpty(validReport))
                {
                    // A fresh view model wraps the built entry, so the owner receives an object
                    // tied to the returned model rather than this editing instance.
                    var entryVM = new DestinationEntry_VM(entry);
                    Apply(entryVM);
                    _CloseWindow?.Invoke();
                }
                else
                {
                    throw new Exception(validReport);
                }
            }
            catch (Exception ex)
            {
                DialogService.ReportException("Failed to apply changes", ex);
            }
        }

        private void CancelMethod()
        {
            // The owner's Cancel runs before the window closes.
            Cancel?.Invoke();
            _CloseWindow?.Invoke();
        }

        public override string ToString()
        {
            return $"{Id} ({Type.ToString()})";
        }
    }
}
