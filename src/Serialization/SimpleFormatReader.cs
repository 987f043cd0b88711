using System;
using System.IO;
using System.Linq;
using System.Text;
using Velletra.Base.Math;

namespace Velletra.Base.Serialization
{
    /// <summary>
    /// Simple format reader takes in a stream and allows simple reading of words and 
    /// basic types at a time. It's mainly for file parsing like configs or level descriptions.
    /// </summary>
    public class SimpleFormatReader : IDisposable
    {
        /// <summary>
        /// Null means either the end of data or a failed open. IsEOF relies on this.
        /// </summary>
        TextReader Reader;

        /// <summary>
        /// The comment char
        /// </summary>
        public char CommentChar { get; set; }

        /// <summary>
        /// An array of all the characters that can split words together that 
        /// should not appear in a word itself. On default there is a space, tab, 
        /// and the return characters.
        /// </summary>
        public char[] Delimiters { get; set; }

        /// <summary>
        /// The array of chars which causes all characters in-between to be considered as one word
        /// </summary>
        public char[] Groupers { get; set; }

        private StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Signifies whether the last word read was the end of a line
        /// </summary>
        bool lastWordIsEndOfLine;

        /// <summary>
        /// CommentChar starts as '\0' and Groupers as null. Groupers must be assigned before
        /// reading, because Contains throws on null.
        /// </summary>
        public SimpleFormatReader()
        {
            Delimiters = new char[4] { ' ', '\t', '\r', '\n' };
        }

        /// <summary>
        /// Only a missing file is caught, which leaves the reader at EOF. Other I/O errors
        /// propagate.
        /// </summary>
        public void OpenFile(string fn)
        {
            try
            {
                Reader = File.OpenText(fn);
            }
            catch (FileNotFoundException)
            {
                Reader = null;
            }
        }

        public void OpenStream(Stream stream)
        {
            try
            {
                Reader = new StreamReader(stream);
            }
            catch (Exception)
            {
                Reader = null;
            }
        }

        public void OpenString(string fulltext)
        {
            Reader = new StringReader(fulltext);
        }

        /// <summary>
        /// Returns whether all data has been read. 
        /// </summary>
        public bool IsEOF
        {
            // True only after a read has hit the end, not while only delimiters remain.
            get { return Reader == null; }
        }

        public bool IsEndOfLine
        {
            get { return lastWordIsEndOfLine; }
        }

        /// <summary>
        /// Reads the next word broken by the set delimiters. This will be interpreted as a string.
        /// </summary>
        public string ReadWord()
        {
            return GetNextWord();
        }

        /// <summary>
        /// Reads the next word broken by the set delimiters. This will be interpreted as an int.
        /// </summary>
        public int ReadInt()
        {
            string next = GetNextWord();
            int val = 0;
            // Null (at EOF) and unparsable text both give 0, which cannot be told apart from a
            // real 0.
            if (int.TryParse(next, out val))
                return val;

            return 0; // If it's not an integer we return 0.
        }

        /// <summary>
        /// Reads the next word broken by the set delimiters. This will be interpreted as a float.
        /// </summary>
        public float ReadFloat()
        {
            string next = GetNextWord();
            float val = 0;
            // Read in the invariant culture, so '.' is the decimal separator whatever the locale.
            // Bad input gives 0.
            if (float.TryParse(next, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
                return val;

            return 0; // If it's not a float we return 0.
        }

        /// <summary>
        /// Reads the next word (or group) from the given stream.
        /// </summary>
        private string GetNextWord()
        {
            // Reset on every call so IsEndOfLine describes only the word just returned.
            lastWordIsEndOfLine = false; // Always reset

            if (Reader == null)
                return null;

            // Scan for the next valid non-delimiter character
            while (true)
            {
                int c = Reader.Peek();
                if (c == -1)
                {
                    Reader.Close();
                    Reader.Dispose();
                    Reader = null; // We're at the end of the stream. All words have been read.
                    return null;
                }

                // At first non-delimiter, consume and break out our loop.
                if (Delimiters.Contains((char)c))
                    Reader.Read(); //Consume.
                else
                    break;
            }

            int ch = Reader.Read();
            if (ch == -1)
            {
                Reader.Close();
                Reader.Dispose();
                Reader = null;
                return null; // We're at the end of the stream. All words have been read.
            }

            // If we've stumbled upon a comment, skip the rest of the line and try to continue.
            if (ch == CommentChar)
            {
                SkipLine();
                return GetNextWord();
            }

            // If the first character found is one of our groupers, we will then read a group.
            if (Groupers.Contains((char)ch))
            {
                // The grouper is the first character encountered that isn't a 'nongrouped delimiter'.
                char grouperChar = (char)ch;

                // sb is shared across calls, so it has to be emptied before each word.
                sb.Length = 0;
                // Now, we read until another instance of the grouper character. Each part is a continuous stream for this word.
                // The stream can't be broken up because of a delimiter. That's the point of Groupers.
                while (true)
                {
                    ch = Reader.Read();
                    // An unterminated group returns what was collected and ends the data.
                    if (ch == -1)
                    {
                        Reader.Close();
                        Reader.Dispose();
                        Reader = null;
                        lastWordIsEndOfLine = true; // Force it to be true, because we're the end of the file
                        return sb.ToString(); // We're at the end of the stream. All words have been read.
                    }

                    //See if we're at the end of the grouped part
                    if (ch == grouperChar)
                    {
                        //We need to return the word which has been read so far.
                        string ret = sb.ToString();

                        //Now, somewhat hackily, check to see whether the next characters are delimiters, to check for end of line (for quick end-of-group checking)
                        while (true)
                        {
                            ch = Reader.Peek(); //Compensate for our "Back" Read() call in those cases
                            if (ch == -1)
                            {
                                Reader.Close();
                                Reader.Dispose();
                                Reader = null;
                                lastWordIsEndOfLine = true;
                                return ret;
                            }

                            if (Delimiters.Contains((char)ch))
                            {
                                // Only '\n' marks the end of a line; a '\r' on its own does not.
                                if ((char)ch == '\n') //Hax...?
                                    lastWordIsEndOfLine = true;

                                Reader.Read(); //Consume.
                            }
                            else
                                break;
                        }

                        return ret;
                    }
                    sb.Append((char)ch);
                }
            }
            else
            {
                sb.Length = 0; // Clear our buffer.
                sb.Append((char)ch); // Start out our word with the character we've already read.
                bool endedWithDelimiter = false;

                //Read until the next delimiter
                while (true)
                {
                    ch = Reader.Peek(); //Compensate for our "Back" Read() call in those cases
                    if (ch == -1)
                    {
                        Reader.Close();
                        Reader.Dispose();
                        Reader = null;
                        lastWordIsEndOfLine = true;
                        return sb.ToString(); // We're at the end of the stream. All words have been read.
                    }

                    if (Delimiters.Contains((char)ch))
                    {
                        //See if it's a delimiter we're looking at. If it is, end our word here and exit.
                        if ((char)ch == '\n') //Hax...?
                            lastWordIsEndOfLine = true;

                        endedWithDelimiter = true;
                        Reader.Read(); //Consume.
                    }
                    else if (Groupers.Contains((char)ch))
                    {
                        //If it's a grouper instead, end our word and exit.
                        return sb.ToString();
                    }
                    else if (endedWithDelimiter)
                        break;
                    else
                    {
                        sb.Append((char)ch); // It's part of this word, so append it to the current sequence of chars we're reading.
                        Reader.Read(); //Consume.
                    }
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// If no newline follows, the data ends here.
        /// </summary>
        private void SkipLine()
        {
            // Read until we hit the end of this line.
            int c;
            do
            {
                c = Reader.Read();
                if (c == -1)
                {
                    Reader.Close();
                    Reader.Dispose();
                    Reader = null;
                    return; // We're at the end of the stream. All words have been read.
                }
            } while (c != '\n');
        }

        /// <summary>
        /// Narrows the delimiters so that spaces and tabs stay inside the word. If the previous
        /// word already ended its line, this returns the following line. Comments and groupers
        /// still apply.
        /// </summary>
        public string ReadToEndOfLine()
        {
            char[] oldDelimiters = Delimiters;
            Delimiters = new char[] { '\r', '\n' };
            string ret = ReadWord();
            Delimiters = oldDelimiters;
            return ret;
        }

        public void Dispose()
        {
            if (Reader != null)
            {
                Reader.Close();
                Reader.Dispose();
            }

            Reader = null;
        }
    }

    public static class SimpleFormatReaderExtensions
    {
        /// <summary>
        /// Reads three floats by reading three words in the reader's stream.
        /// </summary>
        public static Float3 ReadFloat3(this SimpleFormatReader reader)
        {
            // Object initializers run in order, so the words are read as X, Y, Z. Missing or bad
            // words become 0.
            return new Float3()
            {
                X = reader.ReadFloat(),
                Y = reader.ReadFloat(),
                Z = reader.ReadFloat()
            };
        }

        /// <summary>
        /// Reads four floats by reading four words in the reader's stream.
        /// </summary>
        public static Float4 ReadFloat4(this SimpleFormatReader reader)
        {
            return new Float4()
            {
                X = reader.ReadFloat(),
                Y = reader.ReadFloat(),
                Z = reader.ReadFloat(),
                W = reader.ReadFloat()
            };
        }

        /// <summary>
        /// Reads three ints by reading three words in the reader's stream.
        /// </summary>
        public static Int3 ReadInt3(this SimpleFormatReader reader)
        {
            return new Int3()
            {
                X = reader.ReadInt(),
                Y = reader.ReadInt(),
                Z = reader.ReadInt()
            };
        }

        /// <summary>
        /// Reads four ints by reading four words in the reader's stream.
        /// </summary>
        public static Int4 ReadInt4(this SimpleFormatReader reader)
        {
            return new Int4()
            {
                X = reader.ReadInt(),
                Y = reader.ReadInt(),
                Z = reader.ReadInt(),
                W = reader.ReadInt()
            };
        }

        /// <summary>
        /// Reads three floats by reading three words in the reader's stream.
        /// </summary>
        public static Color4F ReadColor3(this SimpleFormatReader reader)
        {
            var f = reader.ReadFloat3();
            // Alpha is fixed at 1.
            return new Color4F(f.X, f.Y, f.Z, 1f);
        }

        /// <summary>
        /// Reads four floats by reading four words in the reader's stream.
        /// </summary>
        public static Color4F ReadColor4(this SimpleFormatReader reader)
        {
            var f = reader.ReadFloat4();
            return new Color4F(f.X, f.Y, f.Z, f.W);
        }
    }
}
