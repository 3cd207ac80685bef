using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml.Serialization;
using DentalConfig.GenericLibrary;
using welnodor;

namespace EvreNor.LibraryPartInfoNS
{
    /// <summary>
    /// contains the public key (if only public is specified) or a key pair for encryption and decryption of the signature
    /// </summary>
    /// <remarks>
    /// we cannot use <see cref="RSAKeyValue"/> due to the missing Q and InverseQ properties which are required to import a key pair
    /// </remarks>
    [Serializable]
    [GenerateXmlSerializerIncludeAttribute()]
    public class PartInfoKeyValue : INotifyPropertyChanged, IPartInfoKeyValue, IObjectToStringForSignature, IEvaluateClassMembersByGenericInfoSignature
    {
        #region Serialized Properties

        /// <summary>
        /// returns the key that can be used to encrypt and decrypt signatures via RSACryptoServiceProvider
        /// </summary>
        [XmlIgnore]
        public RSA RSA
        {
            get
            {
                // Every access builds a new provider from Parameters, so changes to the returned
                // object never reach this instance, and the caller owns it.
                var rsa = new RSACryptoServiceProvider(new CspParameters { Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey | CspProviderFlags.NoPrompt });
                rsa.ImportParameters(Parameters);
                return rsa;
            }
        }

        /// <summary>
        /// these parameters are serialized and can be used by <see cref="RSA"/>
        /// </summary>
        [XmlElement("RSAKeyValue")]
        public RSAParameters Parameters
        {
            get { return _Parameters; }
            // RSAParameters is a struct whose byte arrays are compared by reference. An equal key
            // held in new arrays still counts as a change and raises the event.
            set { if (!_Parameters.Equals(value)) { _Parameters = value; RaisePropertyChanged("Parameters"); } }
        }
        #endregion

        #region Serialized Backing
        /// <summary>
        /// <see cref="Parameters"/>
        /// </summary>
        private RSAParameters _Parameters;
        #endregion

        #region Constructors

        public PartInfoKeyValue()
        {
            // Constructor for serialization operations
        }

        public PartInfoKeyValue(string xml, bool includePrivateParameters)
        {
            var rsa = new RSACryptoServiceProvider(new CspParameters { Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey | CspProviderFlags.NoPrompt });
            rsa.FromXmlString(xml);
            // With includePrivateParameters false, the private part is dropped even if the XML
            // holds it. With true, public-only XML makes the export throw.
            Parameters = rsa.ExportParameters(includePrivateParameters);
        }

        public PartInfoKeyValue(RSA key, bool includePrivateParameters)
        {
            this.Parameters = key.ExportParameters(includePrivateParameters);
        }

        /// <summary>
        /// The key as the XML holds it: with its private part only when the XML has one.
        /// </summary>
        public PartInfoKeyValue(string xml) : this(xml, xml.Contains("<D>"))
        {
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            // Returns the same text that is used for signing, so formatting changes here change
            // signature input.
            return ObjectToStringForSignature();
        }

        /// <summary>
        /// <inheritdoc cref="IObjectToStringForSignature"/>
        /// </summary>
        /// <returns>string representing this <see cref="PartInfoKeyValue"/> including all <see cref="RSAParameters"/>, depending on if <see cref="RSA"/></returns>
        public string ObjectToStringForSignature()
        {
            // uses the xml representation for signing and verifying. Private parameters are only included if the key contains them.
            var rsa = RSA as RSACryptoServiceProvider;
            // PublicOnly depends on whether Parameters hold the private exponent. A key pair
            // therefore yields a different signature string than its public half.
            return rsa.ToXmlString(!rsa.PublicOnly);
        }
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>Occurs when a property value changes.</summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Checks if a property already matches the desired value.  Sets the property and notifies listeners only when necessary.</summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="field">Reference to a property with both getter and setter.</param>
        /// <param name="value">Desired value for the property.</param>
        /// <param name="propertyName">Name of the property used to notify listeners.  This value is optional and can be provided automatically when invoked from compilers that support CallerMemberName.</param>
        /// <returns>True if the value was changed, false if the existing value matched the desired value.</returns>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (object.Equals(field, value))
                return false;

            field = value;

            this.RaisePropertyChanged(propertyName);

            return true;
        }

        /// <summary>Raises this object's PropertyChanged event.</summary>
        /// <param name="propertyName">Name of the property used to notify listeners.  This value is optional and can be provided automatically when invoked from compilers that support <see cref="T:System.Runtime.CompilerServices.CallerMemberNameAttribute"/>.</param>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }
        #endregion
    }
}
