/*
 * Serves file bytes to an embedded ActiveX document-viewer control by answering its open, close,
 * read, write, seek, tell and info events from a local file. HandleOpen either loads a small file
 * whole into a reused buffer and closes the stream, or keeps a read-only FileStream open for
 * streaming; later reads, seeks and tells use whichever source is active. When the Encrypted flag
 * is set, every byte is XORed with 0xFF as it is loaded. During the initial-view window, a read
 * that finds the window expired shrinks the reported length to what has been read so far, marks
 * the instance interrupted and asks the viewer to start its retry timer. A secondary instance can
 * be created for a file named by the open one, and it is detached when this one closes.
 */
using System;
using System.IO;
using AxOUTSIDEXLib;

namespace DALLATIX {
    class IORedirect {
        /// <summary>
        /// Files up to this size (1 MiB) are loaded whole when buffering is allowed. The buffer is
        /// allocated at this full size once and reused by later opens.
        /// </summary>
        const int MAX_BUFFERED_FILE_SIZE = 1048576;
        /// <summary>
        /// Time allowed after StartInitialView before a read interrupts the view.
        /// </summary>
        const int INITIAL_VIEW_INTERVAL = 1000;// milliseconds
        const int IOERR_OK = 0;
        // nonerror errors
        const int IOERR_UNKNOWN = -1;// unknown error
        const int IOERR_NOFILE = -5;// file does not exist
        const int IOERR_BADINFOID = -7;// invalid infoId
        const int IOERR_FALSE = -10;// used for HandleGetInfo

        private StellentViewer viewer;
        private string name;
        /// <summary>
        /// Byte count reported to the control. It is set from the file at open and lowered to
        /// apparentLength when a read is interrupted, so reads stop at that point.
        /// </summary>
        private long length;
        private long position;
        /// <summary>
        /// Highest position reached by any read or seek since the last open; this is the cut-off
        /// used on interruption.
        /// </summary>
        private long apparentLength;
        private bool interrupted;
        private bool canBuffer;
        private bool isBuffered;
        private byte[] buffer;
        private FileStream file;
        /// <summary>
        /// Redirector created by HandleGenSecond for a file named by the open one. There is at most
        /// one at a time, and CloseFile detaches it.
        /// </summary>
        private IORedirect secondary;
        /// <summary>
        /// Window opened by StartInitialView and closed by EndInitialView; HandleRead compares its
        /// start time with INITIAL_VIEW_INTERVAL.
        /// </summary>
        private bool initialViewInProgress;
        private DateTime initialViewStartTime;

        public IORedirect( StellentViewer viewer, bool canBuffer ) {
            this.viewer = viewer;
            this.canBuffer = canBuffer;
            viewer.StellentControl.Open += new AxOUTSIDEXLib._Doixctrl_OpenEventHandler( HandleOpen );
            viewer.StellentControl.Close += new AxOUTSIDEXLib._Doixctrl_CloseEventHandler( HandleClose );
            viewer.StellentControl.Read += new AxOUTSIDEXLib._Doixctrl_ReadEventHandler( HandleRead );
            viewer.StellentControl.Write += new AxOUTSIDEXLib._Doixctrl_WriteEventHandler( HandleWrite );
            viewer.StellentControl.Seek += new AxOUTSIDEXLib._Doixctrl_SeekEventHandler( HandleSeek );
            viewer.StellentControl.Tell += new AxOUTSIDEXLib._Doixctrl_TellEventHandler( HandleTell );
            viewer.StellentControl.GetInfo += new AxOUTSIDEXLib._Doixctrl_GetInfoEventHandler( HandleGetInfo );
        }

        /// <summary>
        /// Any previous file and secondary are released first, and read state is reset so reads
        /// start at offset zero. A file at or above the size limit is closed again and reported as
        /// IOERR_NOFILE. Otherwise, when buffering is allowed and the file fits, it is read whole.
        /// If that single Read returns fewer bytes than the length, the stream is rewound and left
        /// open for streaming instead.
        /// </summary>
        public void HandleOpen( object sender, _Doixctrl_OpenEvent e ) {
            CloseFile();

            e.pvarFile = 1;
            position = 0;
            apparentLength = 0;
            interrupted = false;

            name = (string)e.fileSpec;
            PerfLog.LogEvent( PerfEvents.STELLENT_EVENT, "Stellent open file \"" + name + "\"" );
            file = new FileStream( name, FileMode.Open, FileAccess.Read, FileShare.Read );
            length = file.Length;

            if( length < 33554431 ) { // workaround crash in Stellent DLLs
                e.pResult = IOERR_OK;
                if( canBuffer && length <= MAX_BUFFERED_FILE_SIZE ) {
                    if( buffer == null ) {
                        buffer = new byte[MAX_BUFFERED_FILE_SIZE];
                    }
                    // The cast cannot overflow because length is at most 1048576 on this path.
                    long didRead = file.Read( buffer, 0, (int)length );
                    if( didRead == length ) {
                        // Bytes are inverted in place once at load, so buffered reads copy them
                        // without further change.
                        if( encrypted ) {
                            for( long i = 0; i < didRead; i++ ) {
                                buffer[i] = (byte)( buffer[i] ^ 0xFF );
                            }

                        }
                        isBuffered = true;
                        // With the stream closed, IsHeldOpen reports false and reads come only
                        // from the buffer.
                        file.Close();
                        file = null;
                        return;
                    }
                    // After a short read, the stream is rewound so streaming starts at the
                    // beginning; the file stays open and isBuffered stays false.
                    file.Position = 0;
                }
            } else {
                // The file is too big, so tell Stellent we couldn’t open the file.
                file.Close();
                file = null;
                e.pResult = IOERR_NOFILE;
            }
        }
        /// <summary>
        /// Set through the Encrypted property before a view starts; HandleOpen and HandleRead
        /// consult it.
        /// </summary>
        bool encrypted;
        public void HandleClose( object sender, _Doixctrl_CloseEvent e ) {
            PerfLog.LogEvent( PerfEvents.STELLENT_EVENT, "Stellent close file" );
            CloseFile();

            e.pResult = IOERR_OK;
        }

        /// <summary>
        /// Count and result are preset to an empty successful read, so any path that delivers
        /// nothing reports zero bytes rather than an error.
        /// </summary>
        public void HandleRead( object sender, _Doixctrl_ReadEvent e ) {
            e.pResult = IOERR_OK;
            e.pCount = 0;

            // Interruption fires at most once per open: afterwards length equals apparentLength
            // and interrupted stays true until the next HandleOpen. Example: a 5000-byte file with
            // 2000 bytes read after the interval has passed becomes a 2000-byte file. The next
            // read at position 2000 then returns zero bytes, and the viewer's retry timer
            // redisplays the file later.
            if( !interrupted && apparentLength < length ) {
                if( viewer.UserInputPending() || ( initialViewInProgress && ( DateTime.Now - initialViewStartTime >= TimeSpan.FromMilliseconds( INITIAL_VIEW_INTERVAL ) ) ) ) {
                    length = apparentLength;
                    interrupted = true;
                    viewer.StartFixInterruptedTimer();
                }
            }

            if( isBuffered ) {
                if( position < length ) {
                    // Example: a request size of 4096 with 100 bytes left gives pCount 100.
                    // Because position is below length here, the copy stays inside the loaded
                    // bytes.
                    e.pCount = Math.Min( e.size, (int)( length - position ) );
                    if( e.pCount != 0 ) {
                        byte[] newData = new byte[e.pCount];
                        for( int i = 0; i < e.pCount; ++i ) {
                            newData[i] = buffer[i + position];
                        }
                        e.pData = newData;
                    }
                }
            } else if( file != null ) {
                // A zero or negative count (position at or past length) skips the read. Streamed
                // chunks are inverted here because they were not transformed at open.
                int numToRead = Math.Min( e.size, (int)( length - position ) );
                if( numToRead > 0 ) {
                    byte[] newData = new byte[numToRead];
                    e.pCount = file.Read( newData, 0, numToRead );
                    if( e.pCount != 0 ) {
                        if( encrypted ) {
                            for( int i = 0; i < e.pCount; i++ ) {
                                newData[i] = (byte)( newData[i] ^ 0xFF );
                            }

                        }
                        e.pData = newData;
                    }
                }
            }
            // Both paths advance position by the bytes actually delivered and raise
            // apparentLength, which becomes the cut-off if a later read interrupts.
            position += e.pCount;
            apparentLength = Math.Max( apparentLength, position );
        }

        /// <summary>
        /// The source is read-only, so every write request fails.
        /// </summary>
        public void HandleWrite( object sender, _Doixctrl_WriteEvent e ) {
            e.pResult = IOERR_UNKNOWN;
        }

        /// <summary>
        /// The result starts as failure and becomes OK only once the target is valid and a source
        /// is active. Example: length 1000, origin 2 and offset -10 give 990. A target below 0 or
        /// above length, or an unknown origin, leaves position unchanged. A seek to exactly length
        /// is allowed.
        /// </summary>
        public void HandleSeek( object sender, _Doixctrl_SeekEvent e ) {
            e.pResult = IOERR_UNKNOWN;
            long newPosition;
            switch( e.from ) {
                case 0://(OIX_SEEK_SET)
                    newPosition = e.offset;
                    break;
                case 1://(OIX_SEEK_CUR)
                    newPosition = position + e.offset;
                    break;
                case 2://(OIX_SEEK_END)
                    newPosition = length + e.offset;
                    break;
                default:
                    return;
            }
            if( newPosition < 0 || newPosition > length ) {
                return;
            }
            // Position is updated before the source check, so with neither buffer nor stream open
            // the position still moves but the result stays failure.
            position = newPosition;
            apparentLength = Math.Max( apparentLength, position );
            if( isBuffered ) {
                e.pResult = IOERR_OK;
                return;
            }
            if( file != null ) {
                // Only the streamed path needs the FileStream moved; buffered reads index the
                // array by position directly.
                file.Position = newPosition;
                e.pResult = IOERR_OK;
            }
        }

        /// <summary>
        /// Succeeds only while a buffer or stream is active; position is narrowed to int for the
        /// event field.
        /// </summary>
        public void HandleTell( object sender, _Doixctrl_TellEvent e ) {
            if( isBuffered | file != null ) {
                e.pOffset = (int)position;
                e.pResult = IOERR_OK;
                return;
            }
            e.pResult = IOERR_UNKNOWN;
        }

        /// <summary>
        /// Answers three info queries from the name captured at open; any other id gets
        /// IOERR_BADINFOID.
        /// </summary>
        public void HandleGetInfo( object sender, _Doixctrl_GetInfoEvent e ) {
            switch( e.infoId ) {
                case 4:/*isTemp*/
                    e.pResult = IOERR_FALSE;/*temporary input source*/
                    break;
                case 3:/*shortName*/
                    e.pInfo = Path.GetFileName( name );
                    e.pResult = IOERR_OK;
                    break;
                case 6:/*fileSpec*/
                    e.pInfo = name;
                    e.pResult = IOERR_OK;
                    break;
                default:
                    e.pResult = IOERR_BADINFOID;
                    break;
            }
        }

        /// <summary>
        /// Builds the secondary path from the directory of the open file, turning forward slashes
        /// into backslashes. For example, name docs\a.htm and fileName img/x.gif give
        /// docs\img\x.gif. The new instance does not buffer, inherits the Encrypted flag and,
        /// through its constructor, subscribes to the same control events. The request fails with
        /// IOERR_UNKNOWN when a secondary already exists or the open name has no file part.
        /// </summary>
        public void HandleGenSecond( object sender, _Doixctrl_GenSecondEvent e ) {
            if( secondary == null ) {
                if( Path.GetFileName( name ) != "" ) {
                    string nameTemp = e.fileName;
                    nameTemp = nameTemp.Replace( '/', '\\' );
                    e.fileSpec = Path.GetDirectoryName( name ) + '\\' + nameTemp;
                    e.specType = 13;
                    IORedirect newSecond = new IORedirect( viewer, false );

                    newSecond.Encrypted = Encrypted;
                    secondary = newSecond;
                    e.pvarData = secondary;
                    e.pResult = IOERR_OK;
                    return;
                }
            }
            e.pResult = IOERR_UNKNOWN;
        }

        #region Public Proproties

        public bool Interrupted {
            get { return interrupted; }
        }

        public bool Encrypted {
            get { return encrypted; }
            set { encrypted = value; }

        }
        #endregion

        #region Private Members

        /// <summary>
        /// Returns this instance to the unopened state but keeps the buffer array for reuse.
        /// Detaching the secondary unsubscribes it and, through its own CloseFile, closes its file
        /// and its secondary in turn.
        /// </summary>
        private void CloseFile() {
            isBuffered = false;
            if( file != null ) {
                file.Close();
                file = null;
            }
            if( secondary != null ) {
                secondary.Detach();
            }
            secondary = null;
        }

        /// <summary>
        /// Removal works with fresh delegate instances because delegates compare equal by target
        /// and method, so this undoes the constructor's subscriptions.
        /// </summary>
        private void Detach() {
            viewer.StellentControl.Open -= new AxOUTSIDEXLib._Doixctrl_OpenEventHandler( HandleOpen );
            viewer.StellentControl.Close -= new AxOUTSIDEXLib._Doixctrl_CloseEventHandler( HandleClose );
            viewer.StellentControl.Read -= new AxOUTSIDEXLib._Doixctrl_ReadEventHandler( HandleRead );
            viewer.StellentControl.Write -= new AxOUTSIDEXLib._Doixctrl_WriteEventHandler( HandleWrite );
            viewer.StellentControl.Seek -= new AxOUTSIDEXLib._Doixctrl_SeekEventHandler( HandleSeek );
            viewer.StellentControl.Tell -= new AxOUTSIDEXLib._Doixctrl_TellEventHandler( HandleTell );
            viewer.StellentControl.GetInfo -= new AxOUTSIDEXLib._Doixctrl_GetInfoEventHandler( HandleGetInfo );
            CloseFile();
        }

        #endregion
        /// <summary>
        /// ViewFile calls this before a first view and EndInitialView after it; HandleRead checks
        /// the window on every read.
        /// </summary>
        public void StartInitialView() {
            initialViewInProgress = true;
            initialViewStartTime = DateTime.Now;
        }

        public void EndInitialView() {
            initialViewInProgress = false;
        }

        /// <summary>
        /// True only while data is streamed from an open FileStream, not when the file was buffered
        /// and closed.
        /// </summary>
        public bool IsHeldOpen() {
            return ( this.file != null && !isBuffered );
        }
    }
}
