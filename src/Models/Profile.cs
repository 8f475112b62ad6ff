/*
 * Holds one profile row as stored in SQLite, where most string fields are kept encrypted and get
 * decrypted or encrypted in place. The parameterless transforms leave ProfileId, ProfileName and
 * ProfilePass alone, so ID and name lookups match stored rows and the password stays readable as
 * the key. Calling either transform twice in a row applies it twice, so callers must track which
 * state an instance is in.
 */
using System;
using Crypto = DorriRix.Crypto;
using DorriRix.Services.Models;
namespace DorriRix.Models
{
    public class Profile
    {
        #region Database Properties
        public String LogoPath { get; set; }
        public String NameSurname { get; set; }
        public String SecretKey { get; set; }
        /// <summary>
        /// Primary key, stored in plaintext, so GetProfileByProfileIDAsync and SaveProfileAsync
        /// compare it directly with a caller's ID.
        /// </summary>
        [SQLite.PrimaryKey]
        public String ProfileId { get; set; }
        public String CredentialToken { get; set; }
        public String LocationX { get; set; }
        public String LocationY { get; set; }
        public String LocationDistance { get; set; }
        public String TimeStep { get; set; }
        public String OtpDigit { get; set; }
        public String NotifServiceAddress { get; set; }
        public String NotifServiceAddress2 { get; set; }
        public String PhoneActivation { get; set; }
        public String ExpirationDayCount { get; set; }
        public String PassReq { get; set; }
        public String ProfileName { get; set; }
        /// <summary>
        /// Kept as stored and used as the key for the other fields; when it is empty, a fixed
        /// fallback passphrase is used instead.
        /// </summary>
        public String ProfilePass { get; set; }
        #endregion
        #region Constructors
        public Profile()
        {
        }
        /// <summary>
        /// Copies every column field by field, so the copy keeps whatever encrypted or decrypted
        /// state the source had.
        /// </summary>
        public Profile(Profile profil)
        {
            LogoPath = profil.LogoPath;
            NameSurname = profil.NameSurname;
            SecretKey = profil.SecretKey;
            ProfileId = profil.ProfileId;
            CredentialToken = profil.CredentialToken;
            LocationX = profil.LocationX;
            LocationY = profil.LocationY;
            LocationDistance = profil.LocationDistance;
            TimeStep = profil.TimeStep;
            OtpDigit = profil.OtpDigit;
            NotifServiceAddress = profil.NotifServiceAddress;
            NotifServiceAddress2 = profil.NotifServiceAddress2;
            PhoneActivation = profil.PhoneActivation;
            ExpirationDayCount = profil.ExpirationDayCount;
            PassReq = profil.PassReq;
            ProfileName = profil.ProfileName;
            ProfilePass = profil.ProfilePass;
        }
        #endregion
        #region Encryption-Decryption Methods
        /// <summary>
        /// Fills this object from a service-side IProfile, decrypting each field with
        /// TempClass.ProfilePass rather than this profile's own password. Unlike the parameterless
        /// version, it also decrypts ProfileId, and it never sets ProfileName or ProfilePass.
        /// </summary>
        public void ProfileInfoDecrypt(IProfile profile) 
        {
            LogoPath = Crypto.Process.Decrypt(profile.LogoPath, Tools.TempClass.ProfilePass);
            NameSurname = Crypto.Process.Decrypt(profile.NameSurname, Tools.TempClass.ProfilePass);
            SecretKey = Crypto.Process.Decrypt(profile.SecretKey, Tools.TempClass.ProfilePass);
            ProfileId = Crypto.Process.Decrypt(profile.ProfileId, Tools.TempClass.ProfilePass);
            CredentialToken = Crypto.Process.Decrypt(profile.CredentialToken, Tools.TempClass.ProfilePass);
            LocationX = Crypto.Process.Decrypt(profile.LocationX, Tools.TempClass.ProfilePass);
            LocationY = Crypto.Process.Decrypt(profile.LocationY, Tools.TempClass.ProfilePass);
            LocationDistance = Crypto.Process.Decrypt(profile.LocationDistance, Tools.TempClass.ProfilePass);
            TimeStep = Crypto.Process.Decrypt(profile.TimeStep, Tools.TempClass.ProfilePass);
            OtpDigit = Crypto.Process.Decrypt(profile.OtpDigit, Tools.TempClass.ProfilePass);
            NotifServiceAddress = Crypto.Process.Decrypt(profile.NotifServiceAddress, Tools.TempClass.ProfilePass);
            NotifServiceAddress2 = Crypto.Process.Decrypt(profile.NotifServiceAddress2, Tools.TempClass.ProfilePass);
            PhoneActivation = Crypto.Process.Decrypt(profile.PhoneActivation, Tools.TempClass.ProfilePass);
            ExpirationDayCount = Crypto.Process.Decrypt(profile.ExpirationDayCount, Tools.TempClass.ProfilePass);
            PassReq = Crypto.Process.Decrypt(profile.PassReq, Tools.TempClass.ProfilePass);
        }
        /// <summary>
        /// Decrypts in place with ProfilePass, or with the fixed fallback passphrase when
        /// ProfilePass is null or empty, so profiles without a password go through the same path.
        /// </summary>
        public void ProfileInfoDecrypt()
        {
            string pass = "";
            if (!string.IsNullOrEmpty(ProfilePass))
            {
                pass = ProfilePass;
            }
            else
            {
                pass = "DEFAULT_PROFILE_PASSWORD";
            }

            LogoPath = Crypto.Process.Decrypt(LogoPath, pass);
            NameSurname = Crypto.Process.Decrypt(NameSurname, pass);
            SecretKey = Crypto.Process.Decrypt(SecretKey, pass);
            CredentialToken = Crypto.Process.Decrypt(CredentialToken, pass);
            LocationX = Crypto.Process.Decrypt(LocationX, pass);
            LocationY = Crypto.Process.Decrypt(LocationY, pass);
            LocationDistance = Crypto.Process.Decrypt(LocationDistance, pass);
            TimeStep = Crypto.Process.Decrypt(TimeStep, pass);
            OtpDigit = Crypto.Process.Decrypt(OtpDigit, pass);
            NotifServiceAddress = Crypto.Process.Decrypt(NotifServiceAddress, pass);
            NotifServiceAddress2 = Crypto.Process.Decrypt(NotifServiceAddress2, pass);
            PhoneActivation = Crypto.Process.Decrypt(PhoneActivation, pass);
            ExpirationDayCount = Crypto.Process.Decrypt(ExpirationDayCount, pass);
            PassReq = Crypto.Process.Decrypt(PassReq, pass);
        }
        /// <summary>
        /// Mirrors the parameterless decrypt, with the same key choice and the same fourteen
        /// fields. Changing ProfilePass between an encrypt and the matching decrypt changes the key
        /// used.
        /// </summary>
        public void ProfileInfoEncrypt()
        {
            string pass = "";
            if (!string.IsNullOrEmpty(ProfilePass))
            {
                pass = ProfilePass;
            }
            else
            {
                pass = "DEFAULT_PROFILE_PASSWORD";
            }

            LogoPath = Crypto.Process.Encrypt(LogoPath, pass);
            NameSurname = Crypto.Process.Encrypt(NameSurname, pass);
            SecretKey = Crypto.Process.Encrypt(SecretKey, pass);
            CredentialToken = Crypto.Process.Encrypt(CredentialToken, pass);
            LocationX = Crypto.Process.Encrypt(LocationX, pass);
            LocationY = Crypto.Process.Encrypt(LocationY, pass);
            LocationDistance = Crypto.Process.Encrypt(LocationDistance, pass);
            TimeStep = Crypto.Process.Encrypt(TimeStep, pass);
            OtpDigit = Crypto.Process.Encrypt(OtpDigit, pass);
            NotifServiceAddress = Crypto.Process.Encrypt(NotifServiceAddress, pass);
            NotifServiceAddress2 = Crypto.Process.Encrypt(NotifServiceAddress2, pass);
            PhoneActivation = Crypto.Process.Encrypt(PhoneActivation, pass);
            ExpirationDayCount = Crypto.Process.Encrypt(ExpirationDayCount, pass);
            PassReq = Crypto.Process.Encrypt(PassReq, pass);
        }
        #endregion
    }
}
