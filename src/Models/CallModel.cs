/*
 * Tracks one call for the UI: the caller number, hold and mute flags, call state, the queue the
 * call belongs to, its incoming id and its direction. Cli, Hold, Mute and CallState raise
 * PropertyChanged when they change, while queue, incomingCallId and outBoundCall are set silently.
 * The three wrap-up properties are read-only and pick either the outbound or the inbound settings
 * of queue, according to outBoundCall.
 */
using ZalsaTor.Enums;
using ZalsaTor.Models.Data;
using PhoneNumbers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using WinRT;

namespace ZalsaTor.Models
{
    public class CallModel : INotifyPropertyChanged
    {
        private ParsedPhoneNumber _Cli;
        private bool _hold;
        private bool _mute;
        private CallState _CallState;
        private Queue _queue;
        private string _incomingCallId;
        private bool _outBoundCall;

        public CallModel()
        {
            
        }

        public Queue queue
        {
            get => _queue;
            set
            {
                _queue = value;
            }
        }

        public string incomingCallId
        {
            get => _incomingCallId;
            set
            {
                _incomingCallId = value;
            }
        }

        public bool outBoundCall
        {
            get => _outBoundCall;
            set
            {
                _outBoundCall = value;
            }
        }
        /// <summary>
        /// Reads queue on every access, so queue must be set first or a NullReferenceException
        /// follows. An outbound call returns queue.outboundWrapup and any other call returns
        /// queue.inboundWrapup. No change is raised when queue or outBoundCall changes, so bindings
        /// must refresh on their own.
        /// </summary>
        public int? wrapupTime
        {
            get => outBoundCall ? queue.outboundWrapup : queue.inboundWrapup;
        }

        public int? wrapupTimeLimit
        {
            get => outBoundCall ? queue.outboundWrapExtensionLimit : queue.inboundWrapExtensionLimit;
        }
        /// <summary>
        /// Uses the same direction switch as wrapupTime, here choosing between the outbound and
        /// inbound wrap-up increment fields.
        /// </summary>
        public int? wrapupTimeExtension
        {
            get => outBoundCall ? queue.outboundWrapIncement : queue.inboundWrapIncement;
        }

        public ParsedPhoneNumber Cli
        {
            get => _Cli;
            set
            {
                if (_Cli != value)
                {
                    _Cli = value;
                    OnPropertyChanged(nameof(Cli));
                }
            }
        }
        public bool Hold
        {
            get => _hold;
            set
            {
                if (_hold != value)
                {
                    _hold = value;
                    OnPropertyChanged(nameof(Hold));
                }
            }
        }
        public bool Mute
        {
            get => _mute;
            set
            {
                if (_mute != value)
                {
                    _mute = value;
                    OnPropertyChanged(propertyName: nameof(Mute));
                }
            }
        }
        public CallState CallState
        {
            get => _CallState;
            set
            {
                if (_CallState != value)
                {
                    _CallState = value;
                    OnPropertyChanged(propertyName: nameof(CallState));
                }
            }
        }
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    }
}
