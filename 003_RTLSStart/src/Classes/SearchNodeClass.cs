/*
 * Extends NetworkInformationClass with change-notifying flags, a firmware version and a
 * tConnectable value for a node found by a search. The owner supplies two callbacks that
 * HighlightNode and UnhighlightNode run.
 */
using System;
using RTLSLib;

namespace RTLSStart.Classes
{
    public class SearchNodeClass : NetworkInformationClass
    {
        /// <summary>
        /// Setting IsHighlighted only stores the flag. It cannot reach the private callbacks, so
        /// callers must also call HighlightNode or UnhighlightNode.
        /// </summary>
        private bool _isHighlighted;
        public bool IsHighlighted
        {
            get => _isHighlighted;
            set => Set(ref _isHighlighted, value);
        }

        private bool _isProduction;
        public bool IsProduction
        {
            get => _isProduction;
            set => Set(ref _isProduction, value);
        }

        private VersionClass _firmwareVersion;
        public VersionClass FirmwareVersion
        {
            get => _firmwareVersion;
            set => Set(ref _firmwareVersion, value);
        }

        private tConnectable _connectable;
        public tConnectable Connectable
        {
            get => _connectable;
            set => Set(ref _connectable, value);
        }

        private readonly Action _highlightNode;
        private readonly Action _unhighlightNode;

        public SearchNodeClass(Action highlightNode, Action unhighlightNode)
        {
            _highlightNode = highlightNode;
            _unhighlightNode = unhighlightNode;
        }

        /// <summary>
        /// With no callbacks supplied, both fields are null, so HighlightNode and UnhighlightNode
        /// do nothing because of the null-conditional invoke.
        /// </summary>
        protected SearchNodeClass(): this(null, null)
        {}

        public void HighlightNode() => _highlightNode?.Invoke();

        public void UnhighlightNode() => _unhighlightNode?.Invoke();
    }
}
