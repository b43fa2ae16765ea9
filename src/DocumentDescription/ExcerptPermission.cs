using System;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Excerpt Permission
    /// </summary>
    public class ExcerptPermission : Permission
    {
        protected override PermissionType Type
        {
            get { return PermissionType.Excerpt; }
        }

        /// <summary>
        /// Construction
        /// </summary>
        public ExcerptPermission(IntPtr permission, IntPtr license)
            : base(permission, license)
        { 
        }

        /// <summary>
        /// Create a description of the permission
        /// </summary>
        /// <returns>Descirption</returns>
        protected override string CreateDescription()
        {
            // An empty device ID means the permission is not tied to a device and is left out of
            // the text.
            string deviceId = GetDeviceId();
            string description = string.Empty;

            // When an expiration date exists it takes precedence and the remaining count is not
            // shown.
            if( !ExpirationDate.HasValue )
            {
                // Null means the permission is not consumable, so the text carries no limit.
                int? numberOfCopies = GetCurrentCount();
                if( string.IsNullOrEmpty( deviceId ) )
                {
                    // If there is no device ID, it's just the number of copies
                    if( numberOfCopies.HasValue )
                    {
                        // Placeholders: {0} is the count. In the device variants, {0} is the
                        // device and {1} is the count or date.
                        description = string.Format( App.GetString( "AllowCopyWithLimit" ), numberOfCopies.Value );
                    }
                    else
                    {
                        description = App.GetString( "AllowCopy" );
                    }
                }
                else
                {
                    // With a device ID, include that in the description
                    if( numberOfCopies.HasValue )
                    {
                        description = string.Format( App.GetString( "AllowCopyWithLimitOnDevice" ), deviceId, numberOfCopies.Value );
                    }
                    else
                    {
                        description = string.Format( App.GetString( "AllowCopyOnDevice" ), deviceId );
                    }
                }
            }
            else
            {
                // The date is converted to local time and shown in short date form.
                if( string.IsNullOrEmpty( deviceId ) )
                {
                    // No device ID, just the date
                    description = string.Format( App.GetString( "AllowCopyUntil" ), ExpirationDate.Value.ToLocalTime().ToShortDateString() );
                }
                else
                {
                    // Device ID, include that in the description and the date.
                    description = string.Format( App.GetString( "AllowCopyOnDeviceUntil" ), deviceId,ExpirationDate.Value.ToLocalTime().ToShortDateString() );
                }
            }

            return description;
        }
    }
}
