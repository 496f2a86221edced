/*
 * Holds one record about an installed image: its tag, install time, release date and version. The
 * record is serialized to JSON under numeric property keys, and the two dates pass through a
 * custom converter. Equality and hashing both use all four fields, so records with the same values
 * compare equal and hash alike.
 */
using System;
using IXVEVO.ActiveHealth.Commons.Objects;
using IXVEVO.ActiveHealth.Commons.Objects.Attributes;
using IXVEVO.ActiveHealth.Commons.Json;
using Newtonsoft.Json;

namespace IXVEVO.ActiveHealth.DataClasses.HPITImage
{
    [DataClassKey("7.15")]
    public class HPITImageDataClass: DataClass
    {
        public override String ClassVersion => "1.0";
        public override DateTime DateTime { get; set; }

        [JsonProperty("2")]
        public String InstallTag { get; set; }

        [JsonProperty("3")]
        [JsonConverter(typeof(ActiveHealthDateTimeConverter))]
        public DateTime? InstallDateTime { get; set; }

        [JsonProperty("4")]
        [JsonConverter(typeof(ActiveHealthDateTimeConverter))]
        public DateTime? ReleaseDate { get; set; }

        [JsonProperty("5")]
        public String ImageVersion { get; set; }

        public override string ToString()
        {
            // Joins the four fields with "; ", and a null field becomes an empty segment, e.g.
            // "tag; ; ; v1".
            return InstallTag + "; " + InstallDateTime + "; " + ReleaseDate + "; " + ImageVersion;
        }

        public override bool Equals(object obj)
        {
            // Because the exact runtime types are compared, a subclass instance never equals a
            // base instance, even when their values match.
            if (obj == null || GetType() != obj.GetType()) return false;

            HPITImageDataClass objAsHPITImageDataClass = (HPITImageDataClass)obj;

            if (InstallTag != objAsHPITImageDataClass.InstallTag)
                return false;

            DateTime? tmpInstallDateTime, tmpCompareInstallDateTime;
            tmpInstallDateTime = InstallDateTime;
            tmpCompareInstallDateTime = objAsHPITImageDataClass.InstallDateTime;
            // Two dates match only when both are null or both hold the same value; DateTime
            // inequality compares ticks and ignores Kind.
            if (tmpInstallDateTime.HasValue != tmpCompareInstallDateTime.HasValue ||
                (tmpInstallDateTime.HasValue && tmpInstallDateTime.GetValueOrDefault() != tmpCompareInstallDateTime.GetValueOrDefault()))
                return false;

            DateTime? tmpReleaseDate, tmpCompareReleaseDate;
            tmpReleaseDate = ReleaseDate;
            tmpCompareReleaseDate = objAsHPITImageDataClass.ReleaseDate;
            if (tmpReleaseDate.HasValue != tmpCompareReleaseDate.HasValue ||
                (tmpReleaseDate.HasValue && tmpReleaseDate.GetValueOrDefault() != tmpCompareReleaseDate.GetValueOrDefault()))
                return false;

            if (ImageVersion != objAsHPITImageDataClass.ImageVersion)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Each field is folded in as hash * 31 + fieldHash, with null adding 0, so four null
            // fields give 1 → 31 → 961 → 29791 → 923521.
            int hash = 1;

            hash = hash * 31 + (InstallTag == null ? 0 : InstallTag.GetHashCode());
            hash = hash * 31 + (InstallDateTime == null ? 0 : InstallDateTime.GetHashCode());
            hash = hash * 31 + (ReleaseDate == null ? 0 : ReleaseDate.GetHashCode());
            hash = hash * 31 + (ImageVersion == null ? 0 : ImageVersion.GetHashCode());

            return hash;
        }
    }
}
