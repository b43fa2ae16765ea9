using System;
using System.Text;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Permission base class.
    /// </summary>
    public abstract class Permission : IDisposable
    {
        /// <summary>
        /// Native pointer for the permission
        /// </summary>
        private readonly IntPtr m_permission;

        /// <summary>
        /// Native pointer for the license of the permission
        /// </summary>
        private readonly IntPtr m_license;

        /// Expiration date of the permission
        private readonly DateTime? m_expirationDate;

        /// <summary>
        /// Description of the permission.
        /// </summary>
        private string m_description;

        /// <summary>
        /// Caching value for IsConsumable.
        /// </summary>
        private bool? m_isConsumable;

        /// <summary>
        /// Type of the permission
        /// </summary>
        protected abstract PermissionType Type { get; }

        /// <summary>
        /// Gets a description of the permission.
        /// </summary>
        public string Description
        {
            get
            {
                // The description is built on first use and cached. An empty result counts as not
                // cached and is rebuilt on the next read.
                if( string.IsNullOrEmpty( m_description ) )
                {
                    m_description = CreateDescription();
                }
                return m_description;
            }
        }

        /// <summary>
        /// Available when the permission is not consumable (null count) or has uses left; a count
        /// of 0 or less is unavailable.
        /// </summary>
        public bool IsStillAvailable
        {
            get
            {
                // Get count, if null the permission is not consumable, so it is always available
                int? count = GetCurrentCount();

                // Otherwise, value > 0 is considered available. 0 is not available.
                return count == null || count.Value > 0;
            }
        }

        /// <summary>
        /// Gets whether this permission is consumable.
        /// </summary>
        private bool IsConsumable
        {
            get
            {
                // The native query runs at most once per instance.
                if( !m_isConsumable.HasValue )
                {
                    m_isConsumable = NativeCommandExecutor.Instance.GetPermissionConsumable( m_permission );
                }
                return m_isConsumable.Value;
            }
        }

        public DateTime? ExpirationDate
        {
            get
            {
                return m_expirationDate;
            }
        }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Permission constructor.
        /// </summary>
        /// <param name="permission">Native pointer to the permission</param>
        /// <param name="license">Native pointer to the license for the permission</param>
        public Permission(IntPtr permission, IntPtr license)
        {
            m_permission = permission;
            m_license = license;

            // If the result is 0 this permission doesn't have an expiration date
            ulong expirationMs = NativeCommandExecutor.Instance.GetPermissionExpiration(m_permission);
            // The native value is milliseconds after AppSettings.UnixEpoch, and 0 means no
            // expiration. For example, 86,400,000 gives one day after the epoch.
            m_expirationDate = expirationMs == 0 ? (DateTime?)null : AppSettings.UnixEpoch.AddMilliseconds(expirationMs);
        }

        /// <summary>
        /// Creates the permission.
        /// </summary>
        /// <param name="permissionType">The permission type.</param>
        /// <param name="permission">Native pointer to the permission</param>
        /// <param name="license">Native pointer to the license for the permission</param>
        /// <returns>The newly created permission</returns>
        public static Permission CreatePermission(PermissionType permissionType, IntPtr permission, IntPtr license)
        {
            switch( permissionType )
            {
                case PermissionType.Display:
                    return new DisplayPermission( permission, license );
                case PermissionType.Excerpt:
                    return new ExcerptPermission( permission, license );
                case PermissionType.Print:
                    return new PrintPermission( permission, license );
                default:
                    // Any type other than Display, Excerpt or Print throws instead of returning
                    // null.
                    throw new ArgumentOutOfRangeException("There is no class that deals with this type of permission.");
            }
        }

        /// <summary>
        /// Get a no-permission message for the given permission type.
        /// </summary>
        private static string GetNoPermissionMessage(PermissionType permissionType)
        {
            switch( permissionType )
            {
                case PermissionType.Display:
                    // With no display permission entries, the text describes viewing as allowed,
                    // not forbidden.
                    return App.GetString("AllowViewing");
                case PermissionType.Excerpt:
                    return App.GetString("NoCopyAllowed");
                case PermissionType.Print:
                    return App.GetString("NoPrintingAllowed");
                default:
                    throw new ArgumentOutOfRangeException("There is no message for this type of permission.");
            }
        }

        /// <summary>
        /// Grabs the description of the last permission of a given type.
        /// </summary>
        /// <param name="permissions">Permission descriptions</param>
        /// <param name="permissionType">Permission type</param>
        /// <returns>The description of the permission</returns>
        public static string PickPermissionDescription(Permission[] permissions, PermissionType permissionType)
        {
            // If there are no permissions at all, return the no-permission message
            if ( permissions == null || permissions.Length == 0 || permissions[ 0 ] == null)
            {
                // Only the first element is checked for null. A null later in the array is not
                // caught here.
                return GetNoPermissionMessage(permissionType);
            }

            // Otherwise, find the last permission
            return permissions[permissions.Length - 1].Description;
        }

        /// <summary>
        /// Creates a description of the permission.
        /// </summary>
        /// <returns>The permission description</returns>
        protected abstract string CreateDescription();

        //---------------------------------------------------------------------------
        /// <summary>
        /// Gets the device id of a device associated with the permission, if any.
        /// </summary>
        /// <returns>The device id, or empty string if not permission-specific device associated</returns>
        protected string GetDeviceId()
        {
            // The buffer capacity is passed so the native call knows how many characters it may
            // write.
            StringBuilder idBuffer = new StringBuilder(1024);
            NativeCommandExecutor.Instance.GetPermissionDeviceId(m_permission, idBuffer, idBuffer.Capacity);
            return idBuffer.ToString();
        }

        /// <summary>
        /// Gets number of consumptions left for a permission.
        /// </summary>
        protected int? GetCurrentCount()
        {
            // The count is read from the license by permission type, not from this permission
            // object. All permissions of one type on the same license therefore report the same
            // count.
            return IsConsumable ? (int?)NativeCommandExecutor.Instance.GetPermissionCurrentCount(m_license, Type) : null;
        }

        /// <summary>
        /// Sends a consumption request for the permission
        /// </summary>
        public void Consume()
        {
            int? consumptions = GetCurrentCount();
            // No request is sent when the permission is not consumable or has no uses left.
            if( !consumptions.HasValue || consumptions <= 0 )
            {
                return;
            }

            NativeCommandExecutor.Instance.ConsumePermission( m_license, Type );
        }

        /// <summary>
        /// Get the loan ID of the permission.
        /// </summary>
        public string GetLoanId()
        {
            StringBuilder idBuffer = new StringBuilder(1024);
            NativeCommandExecutor.Instance.GetPermissionLoanId( m_permission, idBuffer, idBuffer.Capacity );
            return idBuffer.ToString();
        }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Destroy this permission and release all associated native objects.
        /// </summary>
        public void Dispose()
        {
            // Only the native permission is released; the license pointer is not released here.
            NativeCommandExecutor.Instance.ReleasePermission(m_permission);
        }
    }
}
