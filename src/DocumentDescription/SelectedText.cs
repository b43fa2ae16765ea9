using System;
using Fennovan.JalsaVel.Interop;
using System.Windows;

namespace Fennovan.JalsaVel.DocumentDescription
{
  /// <summary>
  /// A class used to handle selected text within a document.  This
  /// class manages all the data related selected text and keeps
  /// track of the underlying Range.
  /// </summary>
  public class SelectedText : IDisposable
  {

    /// <summary>
    /// The underlying native range object. This object is created and immediately associated to the
    /// <see cref="SelectedText" /> instance. The range is released when the SelectedText object is disposed.
    /// </summary>
    private readonly Range m_range;

    /// <summary>
    /// The document in which the range exists.
    /// </summary>
    private readonly Document m_doc;

    /// <summary>
    /// The rectangle of text for this native range.
    /// </summary>
    private Rect[] m_rects;

    /// <summary>
    /// Flag used to determine if the current text is
    /// marked.  That is, if it's showing up as highlighted.
    /// </summary>
    private bool m_isTextMarked = false;

    /// <summary>
    /// Gets the <see cref="Range"/> object wrapped by this <see cref="SelectedText"/> instance.
    /// </summary>
    public Range Range
    {
      get { return m_range; }
    }

    /// <summary>
    /// Gets the array of rectangles that define this text selection.
    /// </summary>
    public Rect[] Rectangles
    {
        get 
        {
            return m_rects;
        }
    }

    /// <summary>
    /// Creates a new instance of the <see cref="SelectedText"/> class.
    /// </summary>
    /// <param name="range">The native range object to wrap.</param>
    public SelectedText(Range range, Document doc)
    {
      m_range = range;
      m_doc = doc;
      // The rectangles are computed once, at construction. Later layout changes in the document
      // are not reflected in them.
      m_rects = m_doc.GetRectangles(m_range);
    }

    /// <summary>
    /// Marks the selected text for the document
    /// </summary>
    public void MarkSelectedText()
    {
      // Inverting is its own undo, so a second flip would remove the highlight. The flag makes
      // repeated calls do nothing.
      if( m_isTextMarked )
      {
          return;
      }

      FlipSelectedText();
      m_isTextMarked = true;
    }


    /// <summary>
    /// Unmarks the selected text for the document
    /// </summary>
    public void UnmarkSelectedText()
    {
      // Without this guard, unmarking text that is not marked would invert it and highlight it.
      if( !m_isTextMarked )
      {
          return;
      }

      FlipSelectedText();
      m_isTextMarked = false;
    }

    /// <summary>
    /// Disposes the native range object.
    /// </summary>
    public void Dispose()
    {
        // Only the range is disposed. The document is not owned here, and marked text is not
        // unmarked.
        m_range.Dispose();
    }

    /// <summary>
    /// Flips the marked text to be unmarked and the unmarked to be marked.
    /// Actual image manipulation is delegated to the underlying document.
    /// </summary>
    private void FlipSelectedText()
    {
        // Each rectangle is inverted in place; doing it twice restores the original image.
        foreach (Rect rect in m_rects)
        {
            m_doc.InvertRectangle(rect);
        }
    }
  }
}
