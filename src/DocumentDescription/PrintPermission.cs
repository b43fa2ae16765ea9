/*
 * Builds the text shown for a print permission from the device id, remaining count and expiration
 * that the base Permission class reads through native calls. Permission.Description calls
 * CreateDescription and caches the result.
 */
using System;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Print Permission
    /// </summary>
    public class PrintPermission : Permission
    {
        protected override PermissionType Type
        {
            // Passed to the native count and consume calls, so print usage is counted separately
            // from copy usage.
            get { return PermissionType.Print; }
        }

        /// <summary>
        /// Construction
        /// </summary>
        public PrintPermission(IntPtr permission, IntPtr license)
            : base(permission, license)
        { }


        /// <summary>
        /// Create a description of the permission
        /// </summary>
        /// <returns>Description</returns>
        protected override string CreateDescription()
        {
            string deviceId = GetDeviceId();
            string description = string.Empty;
            // An expiration date takes precedence, and the remaining count is then neither queried
            // nor shown.
            if( !ExpirationDate.HasValue )
            {
                // Null means the permission is not consumable, so it has no print limit. For
                // example, with no device id and 3 prints left, the "AllowPrintingWithLimit" text
                // is formatted with 3.
                int? numberOfPrints = GetCurrentCount();
                if( string.IsNullOrEmpty( deviceId ) )
                {
                    if( numberOfPrints.HasValue )
                    {
                        description = string.Format( App.GetString( "AllowPrintingWithLimit" ), numberOfPrints.Value );
                    }
                    else
                    {
                        description = App.GetString( "AllowPrinting" );
                    }
                }
                else
                {
                    if( numberOfPrints.HasValue )
                    {
                        description = string.Format( App.GetString( "AllowPrintingWithLimitOnDevice" ), deviceId, numberOfPrints.Value );
                    }
                    else
                    {
                        description = string.Format( App.GetString( "AllowPrintingOnDevice" ), deviceId );
                    }
                }
            }
            else
            {
                // The stored expiration is converted to local time and shown as a short date.
                if( string.IsNullOrEmpty( deviceId ) )
                {
                    // No device ID, just the date
                    description = string.Format( App.GetString( "AllowPrintingUntil" ), ExpirationDate.Value.ToLocalTime().ToShortDateString() );
                }
                else
                {
                    // Device ID, include that in the description and the date.
                    description = string.Format( App.GetString( "AllowPrintingOnDeviceUntil" ), deviceId, ExpirationDate.Value.ToLocalTime().ToShortDateString() );
                }
            }

            return description;
        }
    }
}
