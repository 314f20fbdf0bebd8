/*
 * Identifies a subscribed published file by its id and keeps a checksum of that id, which serves
 * as the key for per-item metadata and as the basis for equality. Title, author name, author id
 * and timestamp are stored in the package manager's asset state settings file under keys of the
 * form checksum plus a suffix such as ".title". Each accessor creates a new saved-setting object
 * bound to that key on every call. When the settings file path is null or empty, getters return
 * their defaults and setters do nothing.
 */
using System;
using ColossalFramework.PlatformServices;
using ColossalFramework.Security;
using ColossalFramework.Packaging;

namespace ColossalFramework.Subscription
{
	public class Subscription
	{
		public readonly PublishedFileId m_PublishedFileId;
		string m_Checksum;
		public string checksum {
			get {
				return m_Checksum;
			}
		}
		public string title {
			get {
				string defaultValue = string.Empty;
				if (!string.IsNullOrEmpty (PackageManager.assetStateSettingsFile)) {
					// The default for an unsaved title is the id written as a decimal number, so
					// id 12345 with no stored title reads as "12345".
					SavedString v = new SavedString (checksum + ".title", PackageManager.assetStateSettingsFile, m_PublishedFileId.AsUInt64 .ToString ());
					return v.value;
				}
				return defaultValue;
			}
			set {
				if (!string.IsNullOrEmpty (PackageManager.assetStateSettingsFile)) {
					SavedString savedString = new SavedString (checksum + ".title", PackageManager.assetStateSettingsFile, m_PublishedFileId.AsUInt64 .ToString ());
					savedString.value = value;
				}
			}
		}
		public string authorName {
			get {
				string defaultValue = string.Empty;
				if (!string.IsNullOrEmpty (PackageManager.assetStateSettingsFile)) {
					SavedString v = new SavedString (checksum + ".author", PackageManager.assetStateSettingsFile, defaultValue);
					return v.value;
				}
				return defaultValue;
			}
			set {
				if (!string.IsNullOrEmpty (PackageManager.assetStateSettingsFile)) {
					string defaultValue = string.Empty;
					SavedString savedString = new SavedString (checksum + ".author", PackageManager.assetStateSettingsFile, defaultValue);
					savedString.value = value;
				}
			}
		}
		public ulong authorID {
			get {
				ulong defaultValue = 0u;
				if (!string.IsNullOrEmpty (PackageManager.assetStateSettingsFile)) {
					SavedString v = new SavedString (checksum + ".authorID", PackageManager.assetStateSettingsFile, defaultValue.ToString ());
					ulong result;
					// A stored value that does not parse as an unsigned 64-bit number falls
					// through to the default of 0.
					if (ulong.TryParse (v.value, out result))
						return result;
				}
				return defaultValue;
			}
			set {
				if (!string.IsNullOrEmpty (PackageManager.assetStateSettingsFile)) {
					ulong defaultValue = 0u;
					SavedString savedString = new SavedString (checksum + ".authorID", PackageManager.assetStateSettingsFile, defaultValue.ToString ());
					savedString.value = value .ToString ();
				}
			}
		}
		public DateTime dataTimestamp {
			get {
				DateTime minValue = DateTime.MinValue;
				if (!string.IsNullOrEmpty (PackageManager.assetStateSettingsFile)) {
					// An item with no saved timestamp reads as DateTime.MinValue.
					SavedDateTime v = new SavedDateTime (checksum + ".timestamp", PackageManager.assetStateSettingsFile, minValue);
					return v.value;
				}
				return minValue;
			}
			set {
				if (!string.IsNullOrEmpty (PackageManager.assetStateSettingsFile)) {
					DateTime minValue = DateTime.MinValue;
					SavedDateTime savedDateTime = new SavedDateTime (checksum + ".timestamp", PackageManager.assetStateSettingsFile, minValue);
					savedDateTime.value = value;
				}
			}
		}
		public Subscription(PublishedFileId publishedFileId)
		{
			m_PublishedFileId = publishedFileId;
			// The checksum is computed once from the id's raw bytes, so two subscriptions with the
			// same id get the same checksum.
			m_Checksum = SecurityHelper.CalculateChecksum(BitConverter.GetBytes(m_PublishedFileId.AsUInt64));
		}
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			Subscription subscription = (Subscription)obj;
			return this.checksum == subscription.checksum;
		}
		public bool Equals(Subscription p)
		{
			// A null argument gives false rather than a null dereference.
			return !ReferenceEquals(p, null) && this.checksum == p.checksum;
		}
		public override int GetHashCode()
		{
			// Hashing the checksum matches the equality checks, which also compare only the
			// checksum.
			return this.checksum.GetHashCode();
		}
		public static bool operator ==(Subscription a, Subscription b)
		{
			// Also covers the case where both sides are null, which counts as equal.
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
			{
				return false;
			}
			return a.checksum == b.checksum;
		}
		public static bool operator !=(Subscription a, Subscription b)
		{
			return !(a == b);
		}
	}
}
