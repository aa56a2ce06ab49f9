/*
 * Holds one setting: a key, an optional category, a string value, an optional date value and an
 * optional numeric id. Equality and hashing rest on the key alone, so the stores treat entries
 * with the same key as one setting whatever their category or value. Entries without a key are
 * told apart by id.
 */
using System;
using AlbeLix.Interfaces;

namespace ZenviRio
{
    public class SettingEntry : ISettingEntry
    {
        private String key;
        private String category;
        private String value;
        private int? id = null;
        private DateTime? dateValue = null;

        public SettingEntry()
        {
        }

        public SettingEntry(String key, String category, String value, DateTime? dateValue)
        {
            this.key = key;
            this.category = category;
            this.value = value;
            this.dateValue = dateValue;
        }

        public SettingEntry(String key, String value)
        {
            this.key = key;
            this.value = value;
        }

        public int? Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public String Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        public String Category
        {
            get
            {
                return category;
            }
            set
            {
                category = value;
            }
        }

        public String Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        public DateTime? DateValue
        {
            get
            {
                return dateValue;
            }
            set
            {
                dateValue = value;
            }
        }

        public override string ToString()
        {
            // Prefers the string value, falls back to the date's default formatting, and returns
            // an empty string when both are missing.
            if (value == null && !dateValue.HasValue)
            {
                return "";
            }
            if (value == null)
            {
                return dateValue.ToString();
            }
            return value;
        }

        /// <summary>
        /// An argument that is not a SettingEntry makes the cast throw, giving false. Two keyless
        /// entries are equal when their ids match, including when both ids are null. A keyed entry
        /// compared with a keyless one gives false, and a keyless entry compared with a keyed one
        /// throws inside the try, also giving false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            try
            {
                SettingEntry se = (SettingEntry) obj;
                if (key == null && se.key == null)
                {
                    return id == se.id;
                }
                return (key.Equals(se.key));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Matches Equals: equal keys give equal hashes, and every keyless entry hashes to 0
        /// whatever its id.
        /// </summary>
        public override int GetHashCode()
        {
            if (key == null)
            {
                return 0;
            }
            return key.GetHashCode();
        }
    }
}
