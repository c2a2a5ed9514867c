/*
 * Enumerations for document layout options: alignment, margins, orientation, paper size, typeface.
 */
namespace CytaVex.Print.Documents;

public enum BlockAlign { Left, Center, Right }
public enum PageMargin { Compact, Standard, Letter }
public enum PaperOrientation { Portrait, Landscape }
public enum PaperSize { A4, A5 }
public enum Typeface { Sans, Serif }
