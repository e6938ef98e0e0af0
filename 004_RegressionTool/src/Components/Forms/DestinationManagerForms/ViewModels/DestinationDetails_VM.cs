/*
 * Wraps a destination model in a view model for each kind of destination, and each kind names its
 * entry type to a shared generic base. Passing no model creates an empty one through the new()
 * constraint, so Model is never null after construction. The FTP and SFTP versions also expose the
 * model's password as read-only, with no setter to change it.
 */
using RegressionTool.Components.Forms.DestinationManagerForms.Models;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Components.Forms.DestinationManagerForms.ViewModels
{
    /// <summary>The fields of one kind of destination being edited; the view binds to the model's fields.</summary>
    public abstract class DestinationDetails_VM<T> : NotifyPropertyChangedHelper where T : DestinationEntry, new()
    {
        public T Model { get; private set; }

        protected DestinationDetails_VM(T model)
        {
            Model = model ?? new T();
        }
    }

    public class EmailDestinationEntry_VM : DestinationDetails_VM<EmailDestinationEntry>
    {
        /// <summary>
        /// The default null argument makes the parameterless form open a blank email destination.
        /// </summary>
        public EmailDestinationEntry_VM(EmailDestinationEntry model = null) : base(model) { }
    }

    public class FtpDestinationEntry_VM : DestinationDetails_VM<FtpDestinationEntry>
    {
        public FtpDestinationEntry_VM(FtpDestinationEntry model = null) : base(model) { }

        /// <summary>The stored (encrypted) password.</summary>
        public string Password { get { return Model.Password; } }
    }

    public class SftpDestinationEntry_VM : DestinationDetails_VM<SftpDestinationEntry>
    {
        public SftpDestinationEntry_VM(SftpDestinationEntry model = null) : base(model) { }

        /// <summary>The stored (encrypted) password.</summary>
        public string Password { get { return Model.Password; } }
    }
}
