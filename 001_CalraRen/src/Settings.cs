/*
 * Exposes persisted app values as static properties, each mapped to one string key in the settings
 * store that CrossSettings.Current returns. Every getter asks the store for its key and falls back
 * to a literal default when that key has never been written. Every setter adds or overwrites the
 * key, so a value written on one screen can be read on any other without a set-up call.
 * UserPassword is the one exception: it reads and writes Xamarin.Essentials secure storage and
 * falls back to the settings store only when the secure read returns null. Properties prefixed
 * Edit_ hold a separate copy of ad fields under their own keys, so writes to one set leave the
 * other unchanged.
 */
using System;
using System.Collections.Generic;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace CalraRen
{
    /// <summary>
    /// This is the Settings static class that can be used in your Core solution or in any
    /// of your client applications. All settings are laid out the same exact way with getters
    /// and setters. 
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// CrossSettings.Current is read again on every access instead of being cached in a field,
        /// so each getter and setter uses whatever store the plugin reports at that moment.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Setting Constants

        #region LocalDataBaseVals

        /// <summary>
        /// Reads as empty until something is stored, so an empty result means no id is held. The
        /// key literal is written out in both the getter and the setter, here and in every property
        /// below, so renaming it on only one side would split the value across two keys.
        /// </summary>
        public static string Edit_Ad_GUID
        {
            get { return AppSettings.GetValueOrDefault("Edit_Ad_GUID", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_Ad_GUID", value); }
        }

        #endregion LocalDataBaseVals

        #region FirstStart

        /// <summary>
        /// string.Empty and the "" used in other properties are the same value, so every string
        /// setting in this class reads as empty until it is first written, except those given a
        /// non-empty default.
        /// </summary>
        public static string UserEmail
        {
            get { return AppSettings.GetValueOrDefault("UserEmail", string.Empty); }
            set { AppSettings.AddOrUpdateValue("UserEmail", value); }
        }

        /// <summary>
        /// Kept in the platform's secure storage, not with the other settings. A value an earlier
        /// version left in the settings is still read, and is removed when the password is next set.
        /// </summary>
        public static string UserPassword
        {
            // The getter blocks on GetAsync with .Result, so the calling thread waits for the
            // secure read and any failure surfaces as an AggregateException. Only a null result
            // falls through to the plain settings key, so an empty string held in secure storage
            // is returned as it is.
            get { return Xamarin.Essentials.SecureStorage.GetAsync("UserPassword").Result ?? AppSettings.GetValueOrDefault("UserPassword", string.Empty); }
            // The task from SetAsync is not awaited, so the setter returns before the secure write
            // has finished. The plain settings key is removed in the same call.
            set { Xamarin.Essentials.SecureStorage.SetAsync("UserPassword", value); AppSettings.Remove("UserPassword"); }
        }

        /// <summary>
        /// Held as a plain string rather than a Guid, so no format is checked when it is written,
        /// and an unset value reads as empty.
        /// </summary>
        public static string UserGuid
        {
            get { return AppSettings.GetValueOrDefault("UserGuid", string.Empty); }
            set { AppSettings.AddOrUpdateValue("UserGuid", value); }
        }

        /// <summary>
        /// Kept in the ordinary settings store like the other values here, not in the secure
        /// storage that UserPassword uses.
        /// </summary>
        public static string UserSecret
        {
            get { return AppSettings.GetValueOrDefault("UserSecret", string.Empty); }
            set { AppSettings.AddOrUpdateValue("UserSecret", value); }
        }


        /// <summary>
        /// Defaults to true, so on a fresh install this reads as if saving had been chosen until
        /// something writes false.
        /// </summary>
        public static bool SaveCredentials
        {
            get { return AppSettings.GetValueOrDefault("SaveCredentials", true); }
            set { AppSettings.AddOrUpdateValue("SaveCredentials", value); }
        }

        /// <summary>
        /// The sound and vibration flags have separate keys, and both default to true, so each must
        /// be turned off on its own.
        /// </summary>
        public static bool UserNotifySounds
        {
            get { return AppSettings.GetValueOrDefault("UserNotifySounds", true); }
            set { AppSettings.AddOrUpdateValue("UserNotifySounds", value); }
        }

        public static bool UserNotifyVibrate
        {
            get { return AppSettings.GetValueOrDefault("UserNotifyVibrate", true); }
            set { AppSettings.AddOrUpdateValue("UserNotifyVibrate", value); }
        }

        /// <summary>
        /// Defaults to false, unlike the two notify flags above.
        /// </summary>
        public static bool UserKeepAlive
        {
            get { return AppSettings.GetValueOrDefault("UserKeepAlive", false); }
            set { AppSettings.AddOrUpdateValue("UserKeepAlive", value); }
        }

        /// <summary>
        /// Held as a single string that this class never parses, so its shape is decided entirely
        /// by the code that writes it.
        /// </summary>
        public static string SavedUserDetails
        {
            get { return AppSettings.GetValueOrDefault("SavedUserDetails", ""); }
            set { AppSettings.AddOrUpdateValue("SavedUserDetails", value); }
        }

        /// <summary>
        /// Defaults to true, so the age is treated as shown until false is written.
        /// </summary>
        public static bool UserShowAgeOnAd
        {
            get { return AppSettings.GetValueOrDefault("UserShowAgeOnAd", true); }
            set { AppSettings.AddOrUpdateValue("UserShowAgeOnAd", value); }
        }

        /// <summary>
        /// An unset value reads as new DateTime(), which equals DateTime.MinValue, so callers can
        /// compare against MinValue to tell that no birth date has been saved.
        /// </summary>
        public static DateTime UserDateOfBirth
        {
            get { return AppSettings.GetValueOrDefault("UserDateOfBirth", new DateTime()); }
            set { AppSettings.AddOrUpdateValue("UserDateOfBirth", value); }
        }

        /// <summary>
        /// Height and weight are free-form strings with empty defaults. Their unit is not part of
        /// the value and is kept separately in UserMeasurementUnit.
        /// </summary>
        public static string UserHeight
        {
            get { return AppSettings.GetValueOrDefault("UserHeight", ""); }
            set { AppSettings.AddOrUpdateValue("UserHeight", value); }
        }

        public static string UserWeight
        {
            get { return AppSettings.GetValueOrDefault("UserWeight", ""); }
            set { AppSettings.AddOrUpdateValue("UserWeight", value); }
        }

        /// <summary>
        /// Defaults to "Metric" rather than empty, so readers always get a unit name even before
        /// the user has picked one.
        /// </summary>
        public static string UserMeasurementUnit
        {
            get { return AppSettings.GetValueOrDefault("UserMeasurementUnit", "Metric"); }
            set { AppSettings.AddOrUpdateValue("UserMeasurementUnit", value); }
        }
        
        #endregion FirstStart

        #region AdRelated

        /// <summary>
        /// One of five numbered slots, each under its own key. Nothing here keeps the slots
        /// contiguous, so slot 3 can hold a value while slot 2 is empty. No setter removes a key,
        /// so clearing a slot means writing an empty string.
        /// </summary>
        public static string PhotoToAdd1
        {
            get { return AppSettings.GetValueOrDefault("PhotoToAdd1", ""); }
            set { AppSettings.AddOrUpdateValue("PhotoToAdd1", value); }
        }

        public static string PhotoToAdd2
        {
            get { return AppSettings.GetValueOrDefault("PhotoToAdd2", ""); }
            set { AppSettings.AddOrUpdateValue("PhotoToAdd2", value); }
        }

        public static string PhotoToAdd3
        {
            get { return AppSettings.GetValueOrDefault("PhotoToAdd3", ""); }
            set { AppSettings.AddOrUpdateValue("PhotoToAdd3", value); }
        }

        public static string PhotoToAdd4
        {
            get { return AppSettings.GetValueOrDefault("PhotoToAdd4", ""); }
            set { AppSettings.AddOrUpdateValue("PhotoToAdd4", value); }
        }

        public static string PhotoToAdd5
        {
            get { return AppSettings.GetValueOrDefault("PhotoToAdd5", ""); }
            set { AppSettings.AddOrUpdateValue("PhotoToAdd5", value); }
        }

        /// <summary>
        /// A second set of five slots under RePhotoToAdd keys, running parallel to PhotoToAdd1 to
        /// 5. Writing to one set never changes the other.
        /// </summary>
        public static string RePhotoToAdd1
        {
            get { return AppSettings.GetValueOrDefault("RePhotoToAdd1", ""); }
            set { AppSettings.AddOrUpdateValue("RePhotoToAdd1", value); }
        }

        public static string RePhotoToAdd2
        {
            get { return AppSettings.GetValueOrDefault("RePhotoToAdd2", ""); }
            set { AppSettings.AddOrUpdateValue("RePhotoToAdd2", value); }
        }

        public static string RePhotoToAdd3
        {
            get { return AppSettings.GetValueOrDefault("RePhotoToAdd3", ""); }
            set { AppSettings.AddOrUpdateValue("RePhotoToAdd3", value); }
        }

        public static string RePhotoToAdd4
        {
            get { return AppSettings.GetValueOrDefault("RePhotoToAdd4", ""); }
            set { AppSettings.AddOrUpdateValue("RePhotoToAdd4", value); }
        }

        public static string RePhotoToAdd5
        {
            get { return AppSettings.GetValueOrDefault("RePhotoToAdd5", ""); }
            set { AppSettings.AddOrUpdateValue("RePhotoToAdd5", value); }
        }

        //EditAd Photos
        public static string Edit_PhotoToAdd1
        {
            // The Edit_ photo slots follow the same five-slot pattern as PhotoToAdd under separate
            // keys, so writes here leave the PhotoToAdd values unchanged.
            get { return AppSettings.GetValueOrDefault("Edit_PhotoToAdd1", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_PhotoToAdd1", value); }
        }

        public static string Edit_PhotoToAdd2
        {
            get { return AppSettings.GetValueOrDefault("Edit_PhotoToAdd2", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_PhotoToAdd2", value); }
        }

        public static string Edit_PhotoToAdd3
        {
            get { return AppSettings.GetValueOrDefault("Edit_PhotoToAdd3", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_PhotoToAdd3", value); }
        }

        public static string Edit_PhotoToAdd4
        {
            get { return AppSettings.GetValueOrDefault("Edit_PhotoToAdd4", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_PhotoToAdd4", value); }
        }

        public static string Edit_PhotoToAdd5
        {
            get { return AppSettings.GetValueOrDefault("Edit_PhotoToAdd5", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_PhotoToAdd5", value); }
        }

        /// <summary>
        /// Defaults to 0.5, while AdSearchRadius and Edit_AdSearchRadius default to 0, so an unset
        /// ad radius and an unset search radius read differently.
        /// </summary>
        public static double UserAdRadius
        {
            get { return AppSettings.GetValueOrDefault("UserAdRadius", 0.5); }
            set { AppSettings.AddOrUpdateValue("UserAdRadius", value); }
        }

        /// <summary>
        /// The ad's coordinates are strings here, while AdSearchLat and AdSearchLon are doubles, so
        /// moving a value between them needs parsing or formatting. An unset value is empty, not
        /// "0" as LastPositionLatitude returns.
        /// </summary>
        public static string UserAdLat
        {
            get { return AppSettings.GetValueOrDefault("UserAdLat", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdLat", value); }
        }

        public static string UserAdLon
        {
            get { return AppSettings.GetValueOrDefault("UserAdLon", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdLon", value); }
        }

        /// <summary>
        /// Defaults to "Host". Edit_UserHostOrTravel has the same default, but AdSearchHostTravel
        /// defaults to empty, so the three do not agree until they are written.
        /// </summary>
        public static string UserHostOrTravel
        {
            get { return AppSettings.GetValueOrDefault("UserHostOrTravel", "Host"); }
            set { AppSettings.AddOrUpdateValue("UserHostOrTravel", value); }
        }

        public static string Edit_UserHostOrTravel
        {
            get { return AppSettings.GetValueOrDefault("Edit_UserHostOrTravel", "Host"); }
            set { AppSettings.AddOrUpdateValue("Edit_UserHostOrTravel", value); }
        }

        /// <summary>
        /// The headline and description default to empty and are kept apart from their Edit_ copies
        /// below.
        /// </summary>
        public static string UserAdHeadline
        {
            get { return AppSettings.GetValueOrDefault("UserAdHeadline", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdHeadline", value); }
        }

        public static string UserAdDescription
        {
            get { return AppSettings.GetValueOrDefault("UserAdDescription", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdDescription", value); }
        }

        /// <summary>
        /// The edit copies of the headline and description use their own keys, so writing them
        /// never changes UserAdHeadline or UserAdDescription.
        /// </summary>
        public static string Edit_UserAdHeadline
        {
            get { return AppSettings.GetValueOrDefault("Edit_UserAdHeadline", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_UserAdHeadline", value); }
        }

        public static string Edit_UserAdDescription
        {
            get { return AppSettings.GetValueOrDefault("Edit_UserAdDescription", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_UserAdDescription", value); }
        }

        /// <summary>
        /// Start and end times are stored as strings with no format enforced here, and an unset
        /// value is empty.
        /// </summary>
        public static string UserAdStartTime
        {
            get { return AppSettings.GetValueOrDefault("UserAdStartTime", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdStartTime", value); }
        }

        public static string Edit_UserAdStartTime
        {
            get { return AppSettings.GetValueOrDefault("Edit_UserAdStartTime", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_UserAdStartTime", value); }
        }

        public static string UserAdEndTime
        {
            get { return AppSettings.GetValueOrDefault("UserAdEndTime", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdEndTime", value); }
        }

        /// <summary>
        /// UserAdDate and UserAdDateTime are separate keys. This class keeps no link between them,
        /// so updating one leaves the other as it was.
        /// </summary>
        public static string UserAdDate
        {
            get { return AppSettings.GetValueOrDefault("UserAdDate", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdDate", value); }
        }

		/// <summary>
		/// A flag kept beside the string times that defaults to false.
		/// </summary>
		public static bool OpenTime
		{
			get { return AppSettings.GetValueOrDefault("OpenTime", false); }
			set { AppSettings.AddOrUpdateValue("OpenTime", value); }
		}

		/// <summary>
		/// Stored as a string even though the name suggests a count of days, so callers must parse
		/// it. An unset value reads as empty, and int.Parse on an empty string would throw.
		/// </summary>
		public static string ExpiryDays
		{
			get { return AppSettings.GetValueOrDefault("ExpiryDays", ""); }
			set { AppSettings.AddOrUpdateValue("ExpiryDays", value); }
		}

		public static string Edit_UserAdDate
        {
            get { return AppSettings.GetValueOrDefault("Edit_UserAdDate", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_UserAdDate", value); }
        }

        /// <summary>
        /// Has no unprefixed counterpart in this class, unlike most Edit_ properties.
        /// </summary>
        public static string Edit_UserPublishedMeetTime
        {
            get { return AppSettings.GetValueOrDefault("Edit_UserPublishedMeetTime", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_UserPublishedMeetTime", value); }
        }

        public static string UserAdDateTime
        {
            get { return AppSettings.GetValueOrDefault("UserAdDateTime", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdDateTime", value); }
        }

        /// <summary>
        /// The edit copy below is named Edit_AdNearPostalCode and drops the User part, so it cannot
        /// be found by putting Edit_ in front of this name. Edit_AdLat, Edit_AdLon and
        /// Edit_AdSearchRadius follow the same shorter pattern.
        /// </summary>
        public static string UserAdNearPostalCode
        {
            get { return AppSettings.GetValueOrDefault("UserAdNearPostalCode", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdNearPostalCode", value); }
        }

        public static string Edit_AdNearPostalCode
        {
            get { return AppSettings.GetValueOrDefault("Edit_AdNearPostalCode", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_AdNearPostalCode", value); }
        }

        public static string UserAdCategory
        {
            get { return AppSettings.GetValueOrDefault("UserAdCategory", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdCategory", value); }
        }

        /// <summary>
        /// Edit_UserAdCategory and Edit_UserAdCategoryHolder are two distinct keys, so a value held
        /// in one is not seen through the other.
        /// </summary>
        public static string Edit_UserAdCategory
        {
            get { return AppSettings.GetValueOrDefault("Edit_UserAdCategory", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_UserAdCategory", value); }
        }

        public static string Edit_UserAdCategoryHolder
        {
            get { return AppSettings.GetValueOrDefault("Edit_UserAdCategoryHolder", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_UserAdCategoryHolder", value); }
        }

        /// <summary>
        /// An int counter that defaults to 0. The setter only stores what it is given, so any
        /// increment is a read, add and write done by the caller, and it is not atomic if two
        /// threads do it at once.
        /// </summary>
        public static int AppAdCreationPageCount
        {
            get { return AppSettings.GetValueOrDefault("AppAdCreationPageCount", 0); }
            set { AppSettings.AddOrUpdateValue("AppAdCreationPageCount", value); }
        }

        /// <summary>
        /// Separate from UserRequestedAdIDHolder further down, and each defaults to empty on its
        /// own.
        /// </summary>
        public static string UserRequestedAdID
        {
            get { return AppSettings.GetValueOrDefault("UserRequestedAdID", ""); }
            set { AppSettings.AddOrUpdateValue("UserRequestedAdID", value); }
        }

        #endregion AdRelated

        #region MapRelated

        /// <summary>
        /// The three map mode flags all default to false and are independent keys, so this class
        /// does not prevent more than one of them being true at the same time.
        /// </summary>
        public static bool MapStaticPreviewMode
        {
            get { return AppSettings.GetValueOrDefault("MapStaticPreviewMode", false); }
            set { AppSettings.AddOrUpdateValue("MapStaticPreviewMode", value); }
        }

        public static bool MapSearchMode
        {
            get { return AppSettings.GetValueOrDefault("MapSearchMode", false); }
            set { AppSettings.AddOrUpdateValue("MapSearchMode", value); }
        }

        public static bool OnMapBrowsing
        {
            get { return AppSettings.GetValueOrDefault("OnMapBrowsing", false); }
            set { AppSettings.AddOrUpdateValue("OnMapBrowsing", value); }
        }

        /// <summary>
        /// The 0d literal selects the double overload of GetValueOrDefault to match the property
        /// type. An unset search radius reads as 0.
        /// </summary>
        public static double AdSearchRadius
        {
            get { return AppSettings.GetValueOrDefault("AdSearchRadius", 0d); }
            set { AppSettings.AddOrUpdateValue("AdSearchRadius", value); }
        }

        public static double Edit_AdSearchRadius
        {
            get { return AppSettings.GetValueOrDefault("Edit_AdSearchRadius", 0d); }
            set { AppSettings.AddOrUpdateValue("Edit_AdSearchRadius", value); }
        }

        /// <summary>
        /// 0 is the default for these coordinates, and 0 is also a valid latitude and longitude, so
        /// a stored 0 and a missing key read the same.
        /// </summary>
        public static double AdSearchLat
        {
            get { return AppSettings.GetValueOrDefault("AdSearchLat", 0d); }
            set { AppSettings.AddOrUpdateValue("AdSearchLat", value); }
        }

        public static double AdSearchLon
        {
            get { return AppSettings.GetValueOrDefault("AdSearchLon", 0d); }
            set { AppSettings.AddOrUpdateValue("AdSearchLon", value); }
        }

        /// <summary>
        /// The edit copies of the coordinates are strings like UserAdLat and UserAdLon, not doubles
        /// like AdSearchLat and AdSearchLon.
        /// </summary>
        public static string Edit_AdLat
        {
            get { return AppSettings.GetValueOrDefault("Edit_AdLat", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_AdLat", value); }
        }

        public static string Edit_AdLon
        {
            get { return AppSettings.GetValueOrDefault("Edit_AdLon", ""); }
            set { AppSettings.AddOrUpdateValue("Edit_AdLon", value); }
        }

        /// <summary>
        /// The hidden and flagged flags both default to false until written.
        /// </summary>
        public static bool Edit_AdHiddenStatus
        {
            get { return AppSettings.GetValueOrDefault("Edit_AdHiddenStatus", false); }
            set { AppSettings.AddOrUpdateValue("Edit_AdHiddenStatus", value); }
        }

        public static bool Edit_AdFlaggedStatus
        {
            get { return AppSettings.GetValueOrDefault("Edit_AdFlaggedStatus", false); }
            set { AppSettings.AddOrUpdateValue("Edit_AdFlaggedStatus", value); }
        }

        public static string AdSearchCategory
        {
            get { return AppSettings.GetValueOrDefault("AdSearchCategory", ""); }
            set { AppSettings.AddOrUpdateValue("AdSearchCategory", value); }
        }

        /// <summary>
        /// The From coordinates are kept under keys separate from AdSearchLat and AdSearchLon, and
        /// both pairs default to 0.
        /// </summary>
        public static double AdSearchFromLat
        {
            get { return AppSettings.GetValueOrDefault("AdSearchFromLat", 0d); }
            set { AppSettings.AddOrUpdateValue("AdSearchFromLat", value); }
        }

        public static double AdSearchFromLon
        {
            get { return AppSettings.GetValueOrDefault("AdSearchFromLon", 0d); }
            set { AppSettings.AddOrUpdateValue("AdSearchFromLon", value); }
        }

        /// <summary>
        /// Defaults to false, so an unset value reads as no custom location.
        /// </summary>
        public static bool AdSearchUseCustomLoc
        {
            get { return AppSettings.GetValueOrDefault("AdSearchUseCustomLoc", false); }
            set { AppSettings.AddOrUpdateValue("AdSearchUseCustomLoc", value); }
        }

        public static string AdSearchDate
        {
            get { return AppSettings.GetValueOrDefault("AdSearchDate", ""); }
            set { AppSettings.AddOrUpdateValue("AdSearchDate", value); }
        }

        /// <summary>
        /// AdSearchDate and AdSearchDateTime are independent strings, and neither is derived from
        /// the other here.
        /// </summary>
        public static string AdSearchDateTime
        {
            get { return AppSettings.GetValueOrDefault("AdSearchDateTime", ""); }
            set { AppSettings.AddOrUpdateValue("AdSearchDateTime", value); }
        }

        /// <summary>
        /// The 0.0 here and the 0d used elsewhere are the same double default.
        /// </summary>
        public static double AdSearchAdsInRadius
        {
            get { return AppSettings.GetValueOrDefault("AdSearchAdsInRadius", 0.0); }
            set { AppSettings.AddOrUpdateValue("AdSearchAdsInRadius", value); }
        }

        /// <summary>
        /// Defaults to empty, unlike the "Host" default of UserHostOrTravel.
        /// </summary>
        public static string AdSearchHostTravel
        {
            get { return AppSettings.GetValueOrDefault("AdSearchHostTravel", ""); }
            set { AppSettings.AddOrUpdateValue("AdSearchHostTravel", value); }
        }

        /// <summary>
        /// Searchword and keyword are two separate keys, so setting one leaves the other unchanged.
        /// </summary>
        public static string AdSearchSearchword
        {
            get { return AppSettings.GetValueOrDefault("AdSearchSearchword", ""); }
            set { AppSettings.AddOrUpdateValue("AdSearchSearchword", value); }
        }

        public static string AdSearchKeyword
        {
            get { return AppSettings.GetValueOrDefault("AdSearchKeyword", ""); }
            set { AppSettings.AddOrUpdateValue("AdSearchKeyword", value); }
        }

        /// <summary>
        /// Holds a single string for the first picture, with an empty default.
        /// </summary>
        public static string AdSearchTempFirstPic
        {
            get { return AppSettings.GetValueOrDefault("AdSearchTempFirstPic", ""); }
            set { AppSettings.AddOrUpdateValue("AdSearchTempFirstPic", value); }
        }

        public static string AdSearchOwnerGUID
        {
            get { return AppSettings.GetValueOrDefault("AdSearchOwnerGUID", ""); }
            set { AppSettings.AddOrUpdateValue("AdSearchOwnerGUID", value); }
        }

        /// <summary>
        /// The circle image and its NewFile variant are separate keys. Setting one leaves the other
        /// as it was.
        /// </summary>
        public static string UserAdFirstImageCircle
        {
            get { return AppSettings.GetValueOrDefault("UserAdFirstImageCircle", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdFirstImageCircle", value); }
        }

        public static string UserAdFirstImageCircleNewFile
        {
            get { return AppSettings.GetValueOrDefault("UserAdFirstImageCircleNewFile", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdFirstImageCircleNewFile", value); }
        }

        public static string AdSearchAdToRSVP
        {
            get { return AppSettings.GetValueOrDefault("AdSearchAdToRSVP", ""); }
            set { AppSettings.AddOrUpdateValue("AdSearchAdToRSVP", value); }
        }

        #endregion MapRelated

        #region AppVariables

        /// <summary>
        /// Empty until written. This class supplies no address of its own, so a read before any
        /// write returns empty.
        /// </summary>
        public static string MainServerURL
        {
            get { return AppSettings.GetValueOrDefault("MainServerURL", ""); }
            set { AppSettings.AddOrUpdateValue("MainServerURL", value); }
        }

        /// <summary>
        /// UserAppCenterID and AppCenterInstallID further down are separate keys, and neither is
        /// set from the other here.
        /// </summary>
        public static string UserAppCenterID
        {
            get { return AppSettings.GetValueOrDefault("UserAppCenterID", ""); }
            set { AppSettings.AddOrUpdateValue("UserAppCenterID", value); }
        }

        /// <summary>
        /// Defaults to true, unlike most of the flags in this group.
        /// </summary>
        public static bool UserInboxMode
        {
            get { return AppSettings.GetValueOrDefault("UserInboxMode", true); }
            set { AppSettings.AddOrUpdateValue("UserInboxMode", value); }
        }

        /// <summary>
        /// Defaults to true, so on a fresh install the message reads as already seen until false is
        /// written.
        /// </summary>
        public static bool HasSeenUpdateBootMessage
        {
            get { return AppSettings.GetValueOrDefault("HasSeenUpdateBootMessage", true); }
            set { AppSettings.AddOrUpdateValue("HasSeenUpdateBootMessage", value); }
        }

        /// <summary>
        /// An int, while AppCurrentVersion is a string, so comparing the two needs a conversion by
        /// the caller. An unset value reads as 0.
        /// </summary>
        public static int HasSeenUpdateBootMessageLastVersion
        {
            get { return AppSettings.GetValueOrDefault("HasSeenUpdateBootMessageLastVersion", 0); }
            set { AppSettings.AddOrUpdateValue("HasSeenUpdateBootMessageLastVersion", value); }
        }

        /// <summary>
        /// The whole list is held in one string that this class never splits, so any separator is
        /// chosen by the code that writes it.
        /// </summary>
        public static string PreviewImagesList
        {
            get { return AppSettings.GetValueOrDefault("PreviewImagesList", ""); }
            set { AppSettings.AddOrUpdateValue("PreviewImagesList", value); }
        }

        /// <summary>
        /// The three unread counts are separate ints that each default to 0. This class keeps no
        /// total and does not check one count against the others.
        /// </summary>
        public static int UnReadMessageCount
        {
            get { return AppSettings.GetValueOrDefault("UnReadMessageCount", 0); }
            set { AppSettings.AddOrUpdateValue("UnReadMessageCount", value); }
        }

        public static int OwnerUnreadCount
        {
            get { return AppSettings.GetValueOrDefault("OwnerUnreadCount", 0); }
            set { AppSettings.AddOrUpdateValue("OwnerUnreadCount", value); }
        }

        public static int RepliedToUnreadCount
        {
            get { return AppSettings.GetValueOrDefault("RepliedToUnreadCount", 0); }
            set { AppSettings.AddOrUpdateValue("RepliedToUnreadCount", value); }
        }

        /// <summary>
        /// PushClicked and PushFGUID are separate strings that default to empty, so each has to be
        /// written and cleared on its own.
        /// </summary>
        public static string PushClicked
        {
            get { return AppSettings.GetValueOrDefault("PushClicked", ""); }
            set { AppSettings.AddOrUpdateValue("PushClicked", value); }
        }

        public static string PushFGUID
        {
            get { return AppSettings.GetValueOrDefault("PushFGUID", ""); }
            set { AppSettings.AddOrUpdateValue("PushFGUID", value); }
        }

        /// <summary>
        /// The tutorial flag and its ShowOnce variant are independent keys that both default to
        /// false.
        /// </summary>
        public static bool TutorialHasSeenAdBrowsingTutorial
        {
            get { return AppSettings.GetValueOrDefault("TutorialHasSeenAdBrowsingTutorial", false); }
            set { AppSettings.AddOrUpdateValue("TutorialHasSeenAdBrowsingTutorial", value); }
        }

        public static bool TutorialHasSeenAdBrowsingTutorialShowOnce
        {
            get { return AppSettings.GetValueOrDefault("TutorialHasSeenAdBrowsingTutorialShowOnce", false); }
            set { AppSettings.AddOrUpdateValue("TutorialHasSeenAdBrowsingTutorialShowOnce", value); }
        }

        public static string AppCenterInstallID
        {
            get { return AppSettings.GetValueOrDefault("AppCenterInstallID", ""); }
            set { AppSettings.AddOrUpdateValue("AppCenterInstallID", value); }
        }

        public static string AppCurrentVersion
        {
            get { return AppSettings.GetValueOrDefault("AppCurrentVersion", ""); }
            set { AppSettings.AddOrUpdateValue("AppCurrentVersion", value); }
        }

        public static string LastEditAdInfo
        {
            get { return AppSettings.GetValueOrDefault("LastEditAdInfo", ""); }
            set { AppSettings.AddOrUpdateValue("LastEditAdInfo", value); }
        }

        public static string UserAdsToExpand
        {
            get { return AppSettings.GetValueOrDefault("UserAdsToExpand", ""); }
            set { AppSettings.AddOrUpdateValue("UserAdsToExpand", value); }
        }

        /// <summary>
        /// Empty until a token is written. This class does not fetch or check the token.
        /// </summary>
        public static string DeviceToken
        {
            get { return AppSettings.GetValueOrDefault("DeviceToken", ""); }
            set { AppSettings.AddOrUpdateValue("DeviceToken", value); }
        }

        /// <summary>
        /// The flag and SandboxModeVersion are separate keys, so turning the flag off leaves the
        /// stored version string in place.
        /// </summary>
        public static bool InSandboxMode
        {
            get { return AppSettings.GetValueOrDefault("InSandboxMode", false); }
            set { AppSettings.AddOrUpdateValue("InSandboxMode", value); }
        }

        public static string SandboxModeVersion
        {
            get { return AppSettings.GetValueOrDefault("SandboxModeVersion", ""); }
            set { AppSettings.AddOrUpdateValue("SandboxModeVersion", value); }
        }

        /// <summary>
        /// Defaults to false, so on a fresh install this reads false until something writes true.
        /// </summary>
        public static bool IsFirstLoad
        {
            get { return AppSettings.GetValueOrDefault("IsFirstLoad", false); }
            set { AppSettings.AddOrUpdateValue("IsFirstLoad", value); }
        }

        /// <summary>
        /// Defaults to "0" rather than empty, so parsing an unset value gives 0 instead of failing
        /// as an empty string would.
        /// </summary>
        public static string LastPositionLatitude
        {
            get { return AppSettings.GetValueOrDefault("LastPositionLatitude", "0"); }
            set { AppSettings.AddOrUpdateValue("LastPositionLatitude", value); }
        }

        public static string LastPositionLongitude
        {
            get { return AppSettings.GetValueOrDefault("LastPositionLongitude", "0"); }
            set { AppSettings.AddOrUpdateValue("LastPositionLongitude", value); }
        }

        public static string UserRequestedAdIDHolder
        {
            get { return AppSettings.GetValueOrDefault("UserRequestedAdIDHolder", ""); }
            set { AppSettings.AddOrUpdateValue("UserRequestedAdIDHolder", value); }
        }

        /// <summary>
        /// Another int counter with a 0 default. Updating it is a read and a write by the caller,
        /// like AppAdCreationPageCount.
        /// </summary>
        public static int AdvertCount
        {
            get { return AppSettings.GetValueOrDefault("AdvertCount", 0); }
            set { AppSettings.AddOrUpdateValue("AdvertCount", value); }
        }

        public static bool ShowAdCreationPop
        {
            get { return AppSettings.GetValueOrDefault("ShowAdCreationPop", false); }
            set { AppSettings.AddOrUpdateValue("ShowAdCreationPop", value); }
        }

        /// <summary>
        /// A local flag that defaults to false. It holds only what was last written on this device.
        /// </summary>
        public static bool IsBanned
        {
            get { return AppSettings.GetValueOrDefault("IsBanned", false); }
            set { AppSettings.AddOrUpdateValue("IsBanned", value); }
        }

		/// <summary>
		/// Banner display is off by default, and the tick and height below both read 0 until they
		/// are set.
		/// </summary>
		public static bool UseBanners
		{
			get { return AppSettings.GetValueOrDefault("UseBanners", false); }
			set { AppSettings.AddOrUpdateValue("UseBanners", value); }
		}

		public static int BannerTick
		{
			get { return AppSettings.GetValueOrDefault("BannerTick", 0); }
			set { AppSettings.AddOrUpdateValue("BannerTick", value); }
		}
		public static int BannerHeight
		{
			get { return AppSettings.GetValueOrDefault("BannerHeight", 0); }
			set { AppSettings.AddOrUpdateValue("BannerHeight", value); }
		}
		/// <summary>
		/// BannerCurrent and BannerCurrentURL are separate strings, so updating one leaves the
		/// other unchanged.
		/// </summary>
		public static string BannerCurrent
		{
			get { return AppSettings.GetValueOrDefault("BannerCurrent", ""); }
			set { AppSettings.AddOrUpdateValue("BannerCurrent", value); }
		}

		public static string BannerCurrentURL
		{
			get { return AppSettings.GetValueOrDefault("BannerCurrentURL", ""); }
			set { AppSettings.AddOrUpdateValue("BannerCurrentURL", value); }
		}
		#endregion AppVariables

		#endregion Setting Constants

	}
}
