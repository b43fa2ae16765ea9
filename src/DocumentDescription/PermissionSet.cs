using System;
using System.Collections.Generic;
using System.Text;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// A set of permissions for a given document.
	/// </summary>
	public class PermissionSet : IDisposable
	{
		/// <summary>
		/// All permissions in an array
		/// </summary>
		private readonly Permission[][] m_permissions;

		/// <summary>
		/// Descriptions of the available permissions.  One description per permission type.
		/// </summary>
		private readonly string[] m_permissionsDescriptions;

		/// <summary>
		/// The current loan id.
		/// </summary>
		private readonly string m_loanId;

		/// <summary>
		/// The expiration date of this license, if any.
		/// </summary>
		private readonly DateTime? m_loanExpiration;

		/// <summary>
		/// The current resource id, if any.
		/// </summary>
		private readonly string m_resourceId;

		/// <summary>
		/// Descriptions of all the available permissions.
		/// </summary>
		public string[] PermissionsDescriptions
		{
			get
			{
				return m_permissionsDescriptions;
			}
		}

		/// <summary>
		/// The current loan ID, if any.
		/// </summary>
		public string LoanId
		{
			get
			{
				return m_loanId;
			}
		}

		/// <summary>
		/// The loan expiration, or null if no expiration on the loan.
		/// </summary>
		public DateTime? LoanExpiration
		{
			get
			{
				return m_loanExpiration;
			}
		}

		/// <summary>
		/// The resource ID of the document.
		/// </summary>
		public string ResourceId
		{
			get
			{
				return m_resourceId;
			}
		}

        /// <summary>
        /// Creates a new instance of the permission set.
        /// </summary>
        /// <param name="document">Native document object inheriting from phx_document</param>
        public PermissionSet( IntPtr document )
        {
            // Should only be one license per document, at least contractually..
            IntPtr license = GetDocumentLicense(document);

            // Without a license every field stays null, including m_permissions, which Dispose
            // checks for.
            if (license == IntPtr.Zero)
            {
                return;
            }

            // Create the resource ID
            int idCapacity = NativeCommandExecutor.Instance.GetLicenseResourceIdSize(license);
            // Two characters of headroom over the size the native call reports.
            StringBuilder idBuffer = new StringBuilder(idCapacity + 2);
            NativeCommandExecutor.Instance.GetLicenseResourceId(license, idBuffer, idBuffer.Capacity);
            m_resourceId = idBuffer.ToString();

            // Prime descriptions
            Array permissionTypeValues = Enum.GetValues( typeof( PermissionType ) );
            // The jagged array is indexed by (int)permissionType, which requires the enum values
            // to run 0 to n-1 without gaps.
            m_permissions = new Permission[permissionTypeValues.Length][];
            foreach( PermissionType permissionType in permissionTypeValues )
            {
                string loanId;
                m_permissions[ (int)permissionType ] = CreatePermissions( license, permissionType, out loanId ); 
                // The first non-empty loan ID wins, taken in enum value order across types.
                if( string.IsNullOrEmpty( m_loanId ) && !string.IsNullOrEmpty( loanId ) )
                {
                    m_loanId = loanId;
                }
            }

            // Pick the most recent and first consumable permissions for the descriptions
            m_permissionsDescriptions = CreatePermissionDescriptions( m_permissions );

            // Find the max expiration date, used for loan expiration
            if( m_permissions[ 0 ] != null )
            {
                // Index 0 holds the permissions of the type whose enum value is 0. The loan
                // expiration is the latest date among them; entries without a date are ignored,
                // and if none has a date it stays null.
                foreach( Permission display in m_permissions[ 0 ] )
                {
                    if( display.ExpirationDate.HasValue )
                    {
                        if( !m_loanExpiration.HasValue || display.ExpirationDate.Value > m_loanExpiration.Value )
                        {
                            m_loanExpiration = display.ExpirationDate;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the license present on a document.
        /// </summary>
        /// <param name="document">the document</param>
        /// <returns>the license handle</returns>
        public static IntPtr GetDocumentLicense(IntPtr document)
        {
            // The license cache is refreshed before counting, so the count and index lookups see
            // current data.
            NativeCommandExecutor.Instance.UpdateLicenseCache(document);
            // Only the license at index 0 is used; any further licenses are ignored.
            return NativeCommandExecutor.Instance.GetNumLicenses(document) > 0 ?
                NativeCommandExecutor.Instance.GetLicenseAtIndex(document, 0) :
                IntPtr.Zero;
        }

        /// <summary>
        /// Create permission type with the license.
        /// </summary>
        /// <param name="license">the license with which to query the permission</param>
        /// <param name="permissionType">the permission to query</param>
        /// <param name="loanId">the returned loan ID, or null</param>
        /// <returns>the permission description</returns>
        private Permission[] CreatePermissions(IntPtr license, PermissionType permissionType, out string loanId)
        {
            // The cache for this type is refreshed before the count and index queries below.
            NativeCommandExecutor.Instance.UpdatePermissionCache(license, permissionType);
            uint size = NativeCommandExecutor.Instance.GetNumberOfPermissions(license, permissionType);
            List<Permission> permissions = new List<Permission>();
            // Start the loan ID as null
            loanId = null;
            for (uint i = 0; i < size; i++)
            {
                IntPtr permission = NativeCommandExecutor.Instance.GetPermissionAtIndex(license, permissionType, i);
                // Null handles are skipped, so the result can be shorter than the reported size.
                if (permission == IntPtr.Zero)
                {
                    continue;
                }
                Permission p = Permission.CreatePermission(permissionType, permission, license);
                if (p != null)
                {
                    string permissionLoanId = p.GetLoanId();
                    // Only the first non-empty loan ID among this type's permissions is returned.
                    if (string.IsNullOrEmpty(loanId))
                    {
                        // Look for the first loan ID available
                        if (!string.IsNullOrEmpty(permissionLoanId))
                        {
                            loanId = permissionLoanId;
                        }
                    }
                }
                permissions.Add(p);
            }
            return permissions.ToArray();
        }

        /// <summary>
        /// Create the permission descriptions.
        /// </summary>
        /// <param name="permissions">Array of all permissions</param>
        /// <returns>an array of permission descriptions</returns>
        private string[] CreatePermissionDescriptions( Permission[][] permissions )
        {
            Array permissionTypeValues = Enum.GetValues( typeof( PermissionType ) );
            List<string> descriptions = new List<string>();
            foreach( PermissionType permissionType in permissionTypeValues )
            {
                // One description per enum value, in enum order, so index i matches
                // (int)permissionType.
                descriptions.Add( Permission.PickPermissionDescription( permissions[ (int)permissionType ], permissionType ) );
            }
            return descriptions.ToArray();
        }

        //---------------------------------------------------------------------------
        /// <summary>
        /// Determine whether a permission of a given type is available.
        /// </summary>
        /// <param name="permissionType">Type of permission to check on</param>
        /// <returns>Whether or not the permission is available</returns>
        public bool IsPermissionAvailable(PermissionType permissionType)
        {
            // Only the first permission of the type is checked, matching ConsumePermission below.
            return m_permissions[ (int)permissionType ] != null && m_permissions[ (int)permissionType ].Length > 0 && m_permissions[ (int)permissionType ][ 0 ].IsStillAvailable; 
        }

        /// <summary>
        /// Consumes the first (and only) permission of a given type.
        /// </summary>
        /// <param name="permissionType">Type of permission to consume</param>
        public void ConsumePermission(PermissionType permissionType)
        {
            // Nothing to consume when the type has no permissions.
            if( m_permissions[ (int)permissionType ] == null || m_permissions[ (int)permissionType ].Length == 0 )
            {
                return;
            }

            // Send the consumption request.
            m_permissions[ (int)permissionType ][ 0 ].Consume();
        }

        /// <summary>
        /// Destroy this permission set and release all associated native objects.
        /// </summary>
        public void Dispose()
        {
            // A document without a license has no permissions to release
            if( m_permissions == null )
            {
                return;
            }

            // Clean up permissions
            foreach( Permission[] lines in m_permissions )
            {
                // Disposes every permission created in the constructor, releasing each native
                // permission handle.
                foreach( Permission permission in lines )
                {
                    permission.Dispose();
                }
            }
        }
    }
}
