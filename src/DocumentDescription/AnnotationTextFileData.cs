using System;
using System.IO;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Information from an annotation, formated for a text file to be exported to a user.
	/// </summary>
	public class AnnotationTextFileData
	{
		/// <summary>
		/// Initializes a new instance of the AnnotationTextFileData class.
		/// </summary>
		/// <param name="annotation">The annotation to get information from.</param>
		/// <param name="viewModelDoc">The document to which the annotation belongs.</param>
		public AnnotationTextFileData(Annotation annotation, ViewModelDoc viewModelDoc)
		{
			// An annotation without a date gets an empty date field in the detail line; the time
			// is shown in local time.
			string dateString = annotation.Date.HasValue ? AppSettings.ConvertDateTimeToFormattedString(annotation.Date.Value.ToLocalTime()) : String.Empty;
			m_detailLine = String.Format(Reader.App.GetString("ExportAnnotationDetailMask"), annotation.GetHumanReadablePageNumber(viewModelDoc), dateString);
			// Only notes have body text, and an empty note line leaves out the note section when
			// the file is written.
			m_noteLine = (annotation.Type == AnnotationType.Note) ? annotation.Content : String.Empty;

			// Newlines are turned into spaces so each excerpt stays on a single line of the
			// exported file.
			m_excerpt = annotation.GetName(viewModelDoc).Replace('\n', ' ');
		}

		/// <summary>
		/// Create the excerpt line for the exported file.
		/// </summary>
		/// <param name="permissions">The permissions in effect for this book. (Can be null).</param>
		/// <returns>A string for the excerpt line for use in the exported file.</returns>
		public string GenerateExcerptLine(PermissionSet permissions)
		{
			// A null permission set means no limit; otherwise each excerpt written uses up one
			// Excerpt permission.
			if (permissions == null || permissions.IsPermissionAvailable(PermissionType.Excerpt))
			{
				if (permissions != null)
				{
					permissions.ConsumePermission(PermissionType.Excerpt);
				}

				return m_excerpt;
			}

			// No excerpt permission, do not show excerpt
			return s_noExcerptPermissionLine;
		}

		/// <summary>
		/// Generate the text to be stored for the annotation for this excerpt.
		/// </summary>
		/// <param name="filename">Filsystem filename to save data to.</param>
		/// <param name="libraryItem">The library item to which this annotation belongs.</param>
		/// <param name="annotationData">The annotations to export to this filename.</param>
		/// <param name="permissions">The permissions in effect for this book. (Can be null).</param>
		public static void GenerateAnnotationTextFile(string filename, DocumentLibraryItem libraryItem, AnnotationTextFileData[] annotationData, PermissionSet permissions)
		{
			// Overwrites any existing file at filename rather than appending to it.
			using (StreamWriter writer = new StreamWriter(filename, false))
			{
				writer.WriteLine(libraryItem.Name);
				writer.WriteLine(libraryItem.Author);
				writer.WriteLine(libraryItem.ContentRecord.Metadata.Publisher);
				writer.WriteLine();

				// Records are written in array order; an empty array produces only the book header
				// lines.
				foreach (AnnotationTextFileData annotationTextFileData in annotationData)
				{
					writer.WriteLine();
					writer.WriteLine(s_noteSeparator);
					writer.WriteLine();
					writer.WriteLine(annotationTextFileData.m_detailLine);
					writer.WriteLine();

					writer.WriteLine(s_excerptHeader);
					// Permissions are consumed while writing, so a limited permission set can run
					// out partway through the export, and the later annotations then get the
					// no-permission line instead of their excerpt.
					writer.WriteLine(annotationTextFileData.GenerateExcerptLine(permissions));

					if (!String.IsNullOrEmpty(annotationTextFileData.m_noteLine))
					{
						writer.WriteLine();
						writer.WriteLine(s_noteHeader);
						writer.WriteLine(annotationTextFileData.m_noteLine);
					}
				}
			}
		}

		/// <summary>
		/// These strings are read once when the class is first used, so a later language change
		/// does not affect them.
		/// </summary>
		private static readonly string s_noExcerptPermissionLine = Reader.App.GetString("ExportAnnotationNoExcerptPermission");
		private static readonly string s_noteSeparator = Reader.App.GetString("ExportAnnotationNoteSeparator");
		private static readonly string s_excerptHeader = Reader.App.GetString("ExportAnnotationExcerptHeader");
		private static readonly string s_noteHeader = Reader.App.GetString("ExportAnnotationNoteHeader");

		private readonly string m_detailLine;
		private readonly string m_noteLine;
		private readonly string m_excerpt;
	}
}
