/*
 * Event arguments holding either a sending object or just a type, so handlers can ask which kind
 * of sender raised the event.
 */
using System;
using System.Xml.Serialization;

namespace EvreNor {
    [Serializable]
    public class OnToothPartChangedEventArgs : EventArgs {

        private object _sender;
        private Type _senderType;

        public OnToothPartChangedEventArgs(object sender) {
            _sender = sender;
        }
        public OnToothPartChangedEventArgs(Type senderType) {
            _senderType = senderType;
        }
        public OnToothPartChangedEventArgs() {
            // nothing here, see SenderType property
        }

        /// <summary>
        /// Null unless the object constructor was used.
        /// </summary>
        public object Sender { get { return _sender; } }
        /// <summary>
        /// An explicitly given type wins, else the stored sender's runtime type, else null, as
        /// after the parameterless constructor.
        /// </summary>
        public Type SenderType {
            get {
                if (_senderType != null) return _senderType;
                if (_sender != null) return _sender.GetType();
                return null;
            }
        }
    }
}
