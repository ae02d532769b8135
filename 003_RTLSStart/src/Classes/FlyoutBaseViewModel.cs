/*
 * Abstract base holding bindable settings for a MahApps flyout. Every property stores its value
 * through Caliburn's Set, which raises PropertyChanged only when the new value differs from the
 * stored one, so repeated assignments of the same value from bindings cause no extra
 * notifications.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using System.Windows;

namespace RTLSStart.Classes
    {
    public abstract class FlyoutBaseViewModel : PropertyChangedBase
        {
        private string _header;
        private bool _isOpen;
        private Position _position;
        /// <summary>
        /// A new flyout starts dark, modal and stretched vertically. Header is null, IsOpen,
        /// IsPinned, IsAutoCloseEnabled and KeepAlive are false, and Position holds the enum's zero
        /// value.
        /// </summary>
        private FlyoutTheme _theme = FlyoutTheme.Dark;
        private bool _isModal = true;
        private bool _isPinned;
        private bool _isAutoCloseEnabled;
        private VerticalAlignment _verticalAlignment = VerticalAlignment.Stretch;
        private bool _keepAlive;

        public string Header
            {
            get => _header;
            set => Set(ref _header, value);
            }

        public bool IsOpen
            {
            get => _isOpen;
            set => Set(ref _isOpen, value);
            }

        public Position Position
            {
            get => _position;
            set => Set(ref _position, value);
            }

        public FlyoutTheme Theme
            {
            get => _theme;
            set => Set(ref _theme, value);
            }

        public bool IsModal
            {
            get => _isModal;
            set => Set(ref _isModal, value);
            }

        public bool IsPinned
            {
            get => _isPinned;
            set => Set(ref _isPinned, value);
            }

        public bool IsAutoCloseEnabled
            {
            get => _isAutoCloseEnabled;
            set => Set(ref _isAutoCloseEnabled, value);
            }

        public VerticalAlignment VerticalAlignment
            {
            get => _verticalAlignment;
            set => Set(ref _verticalAlignment, value);
            }

        public bool KeepAlive
            {
            get => _keepAlive;
            set => Set(ref _keepAlive, value);
            }
        }
    }
