/*
 * Backs a dialog for adding, editing or deleting a backbone node identified by a 64-bit MAC
 * string. Each change of MAC64AsString is handed to the given node's SetValue, whose result sets
 * the error flag, which in turn enables or disables the action button. The node is thus updated as
 * the text changes rather than on confirm. The action closes with true, while cancel and close
 * return false.
 */
using RTLSStart.Classes;
using System.ComponentModel.Composition;

namespace RTLSStart.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]

    public class DialogAddEditDeleteBackboneNodeViewModel : DialogViewModel<bool>
    {
        #region Variables ..................................................................
        private readonly BackboneNodeClass _backboneNode;
        private string _dialogTitle;
        private EnumAddEditDelete _addEditDelete;

        private string _mac64AsString;
        /// <summary>
        /// Starts true so the action stays disabled until a value passes validation.
        /// </summary>
        private bool _mac64AsStringHasError = true;
        #endregion


        #region Enumerations Instances .....................................................
        public enum EnumAddEditDelete { Add, Edit, Delete }
        #endregion


        #region Public Properties ..........................................................

        public string DialogTitle
        {
            get => _dialogTitle;
            set => Set(ref _dialogTitle, value);
        }

        public EnumAddEditDelete AddEditDelete
        {
            get => _addEditDelete;
            set => Set(ref _addEditDelete, value);
        }

        public string MAC64AsString
        {
            get => _mac64AsString;
            set
            {
                // Set returns true only on a real change, so validation runs only then; e.g. a
                // null Key leaves the initial error flag at true.
                if (Set(ref _mac64AsString, value))
                    MAC64AsStringHasError = !_backboneNode.SetValue(_mac64AsString);
            }
        }
        public bool MAC64AsStringHasError
        {
            get => _mac64AsStringHasError;
            set
            {
                // The action's enabled state is re-read only when the error flag actually flips.
                if (Set(ref _mac64AsStringHasError, value))
                    NotifyOfPropertyChange(() => CanAddEditDeleteAction);
            }
        }

        public bool CanAddEditDeleteAction => !_mac64AsStringHasError;
        #endregion


        #region Constructors ...............................................................
        public DialogAddEditDeleteBackboneNodeViewModel(BackboneNodeClass backboneNode, EnumAddEditDelete addEditDelete)
        {
            // The title is the mode's name, e.g. Delete gives "Delete".
            DialogTitle = addEditDelete switch
            {
                EnumAddEditDelete.Add => nameof(EnumAddEditDelete.Add),
                EnumAddEditDelete.Edit => nameof(EnumAddEditDelete.Edit),
                EnumAddEditDelete.Delete => nameof(EnumAddEditDelete.Delete),
                _ => DialogTitle,
            };

            _backboneNode = backboneNode;

            AddEditDelete = addEditDelete;

            // Validates the existing key at once, so an edit of a valid node starts enabled.
            MAC64AsString = backboneNode.Key;
        }
        #endregion


        #region Public Methods .............................................................
        /// <summary>
        /// Closes with true; the MAC has already been passed to the node through SetValue while
        /// typing.
        /// </summary>
        public void AddEditDeleteAction() => TryClose(true);
        /// <summary>
        /// Both close with false.
        /// </summary>
        public void CancelAction() => TryClose(false);
        public void Close() => TryClose(false);
        #endregion
    }
}
