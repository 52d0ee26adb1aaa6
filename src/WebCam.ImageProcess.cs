/*
 * Drives the Video for Windows capture library (avicap32) to take frames from the first capture
 * driver and pass them to subscribers, either as Image objects or as BMP-encoded bytes.
 * StartWebCam creates a capture window and connects driver 0. It sets the video format to the
 * requested size when width and height form a supported pair, registers FrameCallBack, and then
 * either grabs one frame or starts a timed preview. FrameCallBack turns each native frame header
 * into an Image sized from mBitmapinfo and raises both subscriber delegates. The setters store new
 * capture settings and restart in preview mode when already started, and CloseWebcam or Stop
 * disconnects the driver and destroys the window. API32 holds the P/Invoke declarations, message
 * constants and marshalled structures.
 */
namespace Masslets
{
    namespace ImageProcess
    {
        using Masslets.Visual;
        using System;
        using System.Drawing;
        using System.Drawing.Imaging;
        using System.Runtime.CompilerServices;
        using System.Runtime.InteropServices;
        
        /// <summary>
        /// Both output interfaces and both public events write to the same two delegate fields, so
        /// a subscriber added either way receives the same frames.
        /// </summary>
        public class WebCam : Masslet, PtrDataOutput, ImageDataOutput
        {
            /// <summary>
            /// tPreview shows a live preview in a visible child of the control handle, while tFrame
            /// uses a window with no style or parent and grabs one frame at start.
            /// </summary>
            public enum GrabType
            {
                tPreview = 0,
                tFrame = 1
            }
            /// <summary>
            /// Parent window for the preview window; zero unless set by the handle constructor or
            /// SetLocalWindowInf.
            /// </summary>
            private IntPtr mControlPtr = IntPtr.Zero;
            //////////////////////////////////////////////////////
            //Capture Format Settings
            //////////////////////////////////////////////////////
            private int VIDEOFRAMEWIDTH   =   320;
            /// <summary>
            /// Requested capture size, 320x240 by default, which sits at index 3 in both supported
            /// arrays; it is changed only through SetCaptureWidth and SetCaptureHeight.
            /// </summary>
            private int VIDEOFRAMEHEIGHT  =   240;
            /// <summary>
            /// The two arrays are paired by index, giving 800x600, 640x480, 352x288, 320x240,
            /// 176x144 and 160x120; a width and height count as a supported resolution only when
            /// they sit at the same index.
            /// </summary>
            private static int[] SUPPORTEDWIDTH  = {800,640,352,320,176,160};
            private static int[] SUPPORTEDHEIGHT = {600,480,288,240,144,120};
            /// <summary>
            /// 66 ms between preview frames is about 15 frames per second (1000 / 66 ≈ 15.2); the
            /// value is applied only inside StartWebCam, which is why SetCaptureFreq restarts a
            /// running capture.
            /// </summary>
            private short CAPFREQENCY = 66;     //Preview rate in milliseconds, it could be varied
            //////////////////////////////////////////////////////
            //End Capture Format Settings
            //////////////////////////////////////////////////////

            int mWidth = 0;
            /// <summary>
            /// Size of the capture window passed to capCreateCaptureWindowA and SetWindowPos; it
            /// stays zero with the default constructor until SetLocalWindowInf runs.
            /// </summary>
            int mHeight = 0;

            /// <summary>
            /// Capture window handle, meaningful only while mbStarted is true; after a failed
            /// connect the window is destroyed but the field keeps its old value.
            /// </summary>
            private IntPtr lwndC;
            /// <summary>
            /// Video format read from the driver at start and possibly resized; FrameCallBack takes
            /// each image's width and height from it, so it has to match the format the driver
            /// actually delivers.
            /// </summary>
            private API32.BITMAPINFO mBitmapinfo = new API32.BITMAPINFO();
            /// <summary>
            /// Guards start and close so a second StartWebCam is a no-op and CloseWebcam only tears
            /// down a window that was connected.
            /// </summary>
            bool mbStarted = false;

            //////////////////////////////////////////////////////////////
            //Payload field
            ///////////////////////////////////////////////////////////////
            API32.FrameEventHandler mFrameEventHandler = null;
            
            
            /// <summary>
            /// Leaves the parent handle zero and the window size 0x0, so SetLocalWindowInf should
            /// supply them before a preview start.
            /// </summary>
            public WebCam()
            {
                mbStarted = false;
            }

            /// <summary>
            /// handle becomes the parent of the preview window; width and height size that window,
            /// not the capture format.
            /// </summary>
            public WebCam(IntPtr handle, int width, int height)
            {
                mControlPtr = handle;
                mWidth = width;
                mHeight = height;
                mbStarted = false;
            }

            /// <summary>
            /// Start the web cam
            /// </summary>
            /// <param name="type">The capture method, preview or single frame</param>
            /// <returns>false if no capture driver is found or it does not connect, otherwise true</returns>
            public bool StartWebCam(GrabType type)
            {
                // An already running capture returns true whatever type is asked for, so a webcam
                // started in preview stays in preview when tFrame is requested.
                if (mbStarted) return true;
                byte[] cDevName = new byte[100];
                byte[] cVerName = new byte[100]; 
                // Only driver index 0 is probed, and its description bytes are reused below as the
                // capture window's title.
                if (false == API32.capGetDriverDescriptionA(0, cDevName, 100, cVerName, 100))  //get devcie name
                {
                    return false;
                }
            
                if(type == GrabType.tFrame)
                {
                    // No window style and no parent, so the window is neither shown nor placed
                    // inside the control.
                    lwndC = API32.capCreateCaptureWindowA(cDevName, 0, 0, 0, mWidth, mHeight, IntPtr.Zero, 0);
                }
                else if(type == GrabType.tPreview)
                {
                    // Created as a visible child of mControlPtr so the driver draws the preview
                    // inside that control.
                    lwndC = API32.capCreateCaptureWindowA(cDevName, API32.WS_VISIBLE | API32.WS_CHILD, 0, 0, mWidth, mHeight, mControlPtr, 0);
                }
            
                //connect to video source
                if (capDriverConnect(lwndC, 0))  //This function connents a capture windows to a capture driver
                {
                    {
                        //////////////////////////////////////////////////////////////////
                        // Retrieve The Current Capture Format
                        //////////////////////////////////////////////////////////////////

                        // Retreive The Current Settings
                        mBitmapinfo = new API32.BITMAPINFO();
                        // Reads the driver's current format into mBitmapinfo before the callback
                        // is registered, so every frame is decoded with a known width and height.
                        capGetVideoFormat(lwndC, ref mBitmapinfo, Converters.SizeOf(mBitmapinfo));

                        int i = Array.IndexOf(SUPPORTEDWIDTH, VIDEOFRAMEWIDTH);
                        int j = Array.IndexOf(SUPPORTEDHEIGHT, VIDEOFRAMEHEIGHT);
                        // i == j means the requested pair shares an index, e.g. 640 and 480 both
                        // at index 1; with 640 and 240 (indexes 1 and 3) nothing is changed. The
                        // format is only rewritten when the driver's width differs, so a driver
                        // already at the requested width keeps its own height.
                        if(i == j && mBitmapinfo.bmiHeader.biWidth != VIDEOFRAMEWIDTH)
                        {
                              //The requested resolution is supported by webcam
                            mBitmapinfo.bmiHeader.biWidth = VIDEOFRAMEWIDTH;
                            mBitmapinfo.bmiHeader.biHeight = VIDEOFRAMEHEIGHT;
                            // Writes the adjusted header back to the driver; mBitmapinfo keeps the
                            // requested size either way, and FrameCallBack relies on it.
                            capSetVideoFormat(lwndC, ref mBitmapinfo, Converters.SizeOf(mBitmapinfo));
                        }

                    }
            
                    // Specify Our FRAMECALLBACK Function
                    mFrameEventHandler = new API32.FrameEventHandler(FrameCallBack);
                    // mFrameEventHandler keeps the delegate referenced by this object while native
                    // code holds only a function pointer to it. SetWindowPos below resizes the
                    // window to mWidth x mHeight; SWP_NOMOVE and SWP_NOZORDER keep its position
                    // and z-order.
                    capSetCallbackOnFrame(lwndC, mFrameEventHandler);
            
                    // Position The Capture Preview Window
                    API32.SetWindowPos(lwndC,0,0,0,mWidth,mHeight,API32.SWP_NOMOVE | API32.SWP_NOZORDER);
                    if(type == GrabType.tFrame)
                    {
                        // In frame mode one frame is grabbed right away, and the frame callback
                        // receives it; later frames come only from GetOneFrame.
                        capGrabFrame(lwndC);
                    }
                    else if(type == GrabType.tPreview)
                    {
                        
                        // Preview Our Capture
                        // The Capture Preview rate is given in milliseconds between frames,
                        // it can be changed by calling 'capPreviewRate'
                        
                        capPreviewRate(lwndC, CAPFREQENCY);
            
            
            
                        // Scale our Frame to fit into the preview window.
                        // So if the capture frame is 320 * 240, and the preview window
                        // is 160 * 120, our real picture data will be automatically Shrinked.
                        capPreviewScale(lwndC, true);
            
            
                        // Diaplay our Picture
                        capPreview(lwndC, true);
                    }
                    // Only set when the driver connects.
                    mbStarted = true;
                }
                else
                {
                    // Nothing started, so the capture window is not kept.
                    API32.DestroyWindow(lwndC);
                }
                // True only when the driver connected; a failed connect leaves mbStarted false so
                // a later StartWebCam tries again.
                return mbStarted;
            }

            /// <summary>
            /// Close Webcam if it is started
            /// </summary>
            public void CloseWebcam()
            {
                // Disconnects the driver and destroys the capture window made in StartWebCam.
                if (mbStarted)
                {
                    // Disconnects before destroying the window so the driver is released while its
                    // window still exists; resetting mbStarted lets StartWebCam run again.
                    capDriverDisconnect(lwndC);
                    API32.DestroyWindow(lwndC);
                    mbStarted = false;
                }
            }
           
            /// <summary>
            /// Silently does nothing before a successful start; otherwise the grabbed frame reaches
            /// subscribers through FrameCallBack.
            /// </summary>
            public void GetOneFrame()
            {
                if(mbStarted) capGrabFrame(lwndC);
            }

            #region 上层接口
            /// <summary>
            /// Each wrapper sends one capture message to the window and returns SendMessage's
            /// result as bool; i is the driver index, which StartWebCam passes as 0 to match the
            /// description it read.
            /// </summary>
            private bool capDriverConnect(IntPtr lwnd, short i)
            {
                return API32.SendMessage(lwnd, API32.WM_CAP_DRIVER_CONNECT, i, 0);
            }

            private bool capDriverDisconnect(IntPtr lwnd)
            {
                return API32.SendMessage(lwnd, API32.WM_CAP_DRIVER_DISCONNECT, 0, 0);
            }

            private bool capPreview(IntPtr lwnd, bool f)
            {
                return API32.SendMessage(lwnd, API32.WM_CAP_SET_PREVIEW, f, 0);
            }

            private bool capPreviewRate(IntPtr lwnd, short wMS)
            {
                return API32.SendMessage(lwnd, API32.WM_CAP_SET_PREVIEWRATE, wMS, 0);
            }

            private bool capPreviewScale(IntPtr lwnd, bool f)
            {
                return API32.SendMessage(lwnd, API32.WM_CAP_SET_SCALE, f, 0);
            }

            /// <summary>
            /// Grabs a single frame on demand and hands it to the callback set by
            /// capSetCallbackOnFrame.
            /// </summary>
            private bool capGrabFrame(IntPtr lwnd)
            {
                return API32.SendMessage(lwnd, API32.WM_CAP_GRAB_FRAME, 0, 0);
            }

            /// <summary>
            /// lpProc is marshalled as a native function pointer, so the caller has to keep the
            /// delegate alive for as long as the window can call it.
            /// </summary>
            private bool capSetCallbackOnFrame(IntPtr lwnd, API32.FrameEventHandler lpProc)
            {
                return API32.SendMessage(lwnd, API32.WM_CAP_SET_CALLBACK_FRAME, 0, lpProc);
            }

            /// <summary>
            /// CapFormatSize tells the driver how many bytes of BmpFormat it may fill or read; both
            /// format wrappers pass Converters.SizeOf of the same structure.
            /// </summary>
            private bool capGetVideoFormat(IntPtr lwnd, ref API32.BITMAPINFO BmpFormat, int CapFormatSize)
            {
                return API32.SendMessage(lwnd, API32.WM_CAP_GET_VIDEOFORMAT, CapFormatSize, ref BmpFormat);
            }
            private bool capSetVideoFormat(IntPtr lwnd, ref API32.BITMAPINFO BmpFormat, int CapFormatSize)
            {
                return API32.SendMessage(lwnd, API32.WM_CAP_SET_VIDEOFORMAT, CapFormatSize, ref BmpFormat);
            }
            #endregion

            #region CALLBACK实现
            /// <summary>
            /// Runs for each captured frame; lpVHdr points to a native VIDEOHDR whose lpData holds
            /// the raw pixels.
            /// </summary>
            private void FrameCallBack(IntPtr lwnd, IntPtr lpVHdr)
            {
                API32.VIDEOHDR videoHeader = new API32.VIDEOHDR();
                videoHeader = (API32.VIDEOHDR)Converters.GetStructure(lpVHdr, videoHeader);
                // The dimensions come from mBitmapinfo rather than the header, because VIDEOHDR
                // carries only the buffer address and lengths.
                Image img = Converters.dataToImage(mBitmapinfo.bmiHeader.biWidth, mBitmapinfo.bmiHeader.biHeight, videoHeader.lpData);
                // Image subscribers receive the same Image object and own it; byte subscribers get
                // it encoded again as BMP, which costs an extra encode per frame only when someone
                // listens.
                bool bHanded = null != mPtrListener;
                if(bHanded)
                {
                    mPtrListener(this, new ImageEventArgs(img));
                }
                if(null != mDataListener)
                {
                    byte[] imgData = Converters.imageToByteArray(img, System.Drawing.Imaging.ImageFormat.Bmp);
                    mDataListener(this, new MassletEventArgs(imgData));
                }
                if(!bHanded) img.Dispose();
            }
           
            #endregion

            /// <summary>
            /// Always starts in preview mode; returns false when no capture driver is found or connects.
            /// </summary>
            public override bool Start()
            {
                return StartWebCam(GrabType.tPreview);
            }

            /// <summary>
            /// Always reports success, whether or not the webcam was running.
            /// </summary>
            public override bool Stop()
            {
                CloseWebcam();
                return true;
            }
           
            /// <summary>
            /// Single multicast delegates; null means nobody is subscribed, which FrameCallBack
            /// uses to skip delivery, BMP encoding and, for images, ownership transfer.
            /// </summary>
            private ImageRefReadyEventHandler mPtrListener;
            private MassletDataReadyEventHandler mDataListener;

            /// <summary>
            /// The add and remove accessors are synchronized on this instance; the AddSubscriber
            /// methods below change the same fields directly.
            /// </summary>
            public event ImageRefReadyEventHandler PtrDataReadyEvent
            {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add { mPtrListener += value; }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove { mPtrListener -= value; }
            }

            public event MassletDataReadyEventHandler ImageDataReadyEvent
            {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add { mDataListener += value; }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove { mDataListener -= value; }
            }

            /// <summary>
            /// bAdd true subscribes and false unsubscribes; removing a handler that was never added
            /// leaves the list unchanged.
            /// </summary>
            void PtrDataOutput.AddSubscriber(ImageRefReadyEventHandler subs, bool bAdd)
            {
                
                if(bAdd) mPtrListener += subs;
                else mPtrListener -= subs;
            }
            void ImageDataOutput.AddSubscriber(MassletDataReadyEventHandler subs, bool bAdd)
            {
                
                if(bAdd) mDataListener += subs;
                else mDataListener -= subs;
            }

            /// <summary>
            /// Unsupported or unchanged widths are ignored. A supported width is stored even when
            /// it does not yet pair with the current height, and a running capture restarts only
            /// once they pair: with height 240, setting 640 just stores it, and a later
            /// SetCaptureHeight(480) finds index 1 on both sides and restarts. The restart is
            /// always in preview mode.
            /// </summary>
            public void SetCaptureWidth(int w)
            {
                if (w == VIDEOFRAMEWIDTH) return;
                int i = Array.IndexOf(SUPPORTEDWIDTH, w);
                if (-1 == i) return;
                VIDEOFRAMEWIDTH = w;
                if(i == Array.IndexOf(SUPPORTEDHEIGHT, VIDEOFRAMEHEIGHT) && mbStarted) //If it is started before, restart with setting applied
                {
                    CloseWebcam();
                    StartWebCam(GrabType.tPreview);
                }
            }

            /// <summary>
            /// Mirrors SetCaptureWidth: the height is stored if supported, and a running capture
            /// restarts in preview mode only when it shares an index with the current width.
            /// </summary>
            public void SetCaptureHeight(int h)
            {
                if (h == VIDEOFRAMEHEIGHT) return;
                int i = Array.IndexOf(SUPPORTEDHEIGHT, h);
                if (-1 == i) return;
                VIDEOFRAMEHEIGHT = h;
                if (i == Array.IndexOf(SUPPORTEDWIDTH, VIDEOFRAMEWIDTH) && mbStarted) //If it is started before, restart with setting applied
                {
                    CloseWebcam();
                    StartWebCam(GrabType.tPreview);
                }
            }

            /// <summary>
            /// Any change restarts a running capture in preview mode, because the rate is applied
            /// only during StartWebCam.
            /// </summary>
            public void SetCaptureFreq(int f)
            {
                if (CAPFREQENCY == f) return;
                CAPFREQENCY = (short)f;
                if (mbStarted)
                {
                    CloseWebcam();
                    StartWebCam(GrabType.tPreview);
                }
            }

            /// <summary>
            /// Only stores the values; the running window is not moved or resized, and they take
            /// effect at the next StartWebCam.
            /// </summary>
            public void SetLocalWindowInf(IntPtr handle, int w, int h)
            {
                mControlPtr = handle;
                mWidth = w;
                mHeight = h;
            }
         }

        /// <summary>
        /// P/Invoke surface for avicap32 and User32, with the message numbers and structure layouts
        /// the wrappers in WebCam send.
        /// </summary>
        internal class API32
        {
            // Constnts of Capture Actions
            public const Int32 WM_USER = 0x400;
            public const Int32 WS_CHILD = 0x40000000;
            public const Int32 WS_VISIBLE = 0x10000000;
            public const int SWP_NOMOVE = 0x2;
            public const int SWP_NOZORDER = 0x4;
            public const Int32 WM_CAP_START = WM_USER;
            /// <summary>
            /// Capture messages are offsets from WM_USER (0x400); for example, driver connect is
            /// 0x400 + 10 = 0x40A.
            /// </summary>
            public const Int32 WM_CAP_DRIVER_CONNECT = WM_CAP_START + 10;
            public const Int32 WM_CAP_DRIVER_DISCONNECT = WM_CAP_START + 11;
            public const Int32 WM_CAP_SET_CALLBACK_FRAME = WM_CAP_START + 5;
            public const Int32 WM_CAP_SET_PREVIEW = WM_CAP_START + 50;
            public const Int32 WM_CAP_SET_PREVIEWRATE = WM_CAP_START + 52;
            public const Int32 WM_CAP_SET_SCALE = WM_CAP_START + 53;
            public const Int32 WM_CAP_GET_VIDEOFORMAT = WM_CAP_START + 44;
            public const Int32 WM_CAP_SET_VIDEOFORMAT = WM_CAP_START + 45;
            public const Int32 WM_CAP_GRAB_FRAME = WM_CAP_START + 60;


            // Video Frame Info Header
            //  Passed to the FrameCallBack function for every captured frame,
            //  lpData points to the frame data and dwBytesUsed is its length
            [StructLayoutAttribute(LayoutKind.Sequential)]
            public struct VIDEOHDR
            {
                [MarshalAs(UnmanagedType.I4)] public Int32 lpData;  // actually pointer to data
                [MarshalAs(UnmanagedType.I4)] public Int32 dwBufferLength;
                [MarshalAs(UnmanagedType.I4)] public Int32 dwBytesUsed; // Valid data length in the buffer
                [MarshalAs(UnmanagedType.I4)] public Int32 dwTimeCaptured;
                [MarshalAs(UnmanagedType.I4)] public Int32 dwUser;
                [MarshalAs(UnmanagedType.I4)] public Int32 dwFlags;
                /// <summary>
                /// ByValArray with SizeConst 4 marshals the reserved field inline as exactly four
                /// 32-bit values, matching the native header layout.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
                public Int32[] dwReserved;
            }
            // Callback Functions which triggered when capture a frame
            public delegate void FrameEventHandler(IntPtr lwnd, IntPtr lpVHdr);


            //  Creates the capture window which is later connected
            //  to a video source driver
            [DllImport("avicap32.dll")]
            public static extern IntPtr capCreateCaptureWindowA([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] byte[] lpszWindowName, Int32 dwStyle, Int32 x, Int32 y, Int32 nWidth, Int32 nHeight, IntPtr hWndParent, Int32 nID);


            /// <summary>
            /// Fills lpszName and lpszVer with the driver description and version, each limited to
            /// the given byte count, and returns false when no driver exists at index wDriver.
            /// </summary>
            [DllImport("avicap32.dll")]
            public static extern bool capGetDriverDescriptionA(Int16 wDriver, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] byte[] lpszName, Int32 cbName, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)] byte[] lpszVer, Int32 cbVer);

            [DllImport("avicap32.dll")]
            public static extern Int32 capGetVideoFormat(IntPtr hWnd, IntPtr psVideoFormat, Int32 wSize);

            /// <summary>
            /// The overloads differ only in marshalled parameter types: bool for on/off flags,
            /// Int16 for driver index and preview rate, a delegate for the frame callback, and a
            /// ref BITMAPINFO with an Int32 size for the format messages.
            /// </summary>
            [DllImport("User32.dll")]
            public static extern bool SendMessage(IntPtr hWnd, Int32 wMsg, bool wParam, int lParam);
            [DllImport("User32.dll")]
            public static extern bool SendMessage(IntPtr hWnd, Int32 wMsg, Int16 wParam, int lParam);
            [DllImport("User32.dll")]
            public static extern bool SendMessage(IntPtr hWnd, Int32 wMsg, Int16 wParam, FrameEventHandler lParam);
            [DllImport("User32.dll")]
            public static extern bool SendMessage(IntPtr hWnd, Int32 wMsg, Int32 wParam, ref BITMAPINFO lParam);


            [DllImport("User32.dll")]
            public static extern bool DestroyWindow(IntPtr hWnd);

            /// <summary>
            /// cx and cy give the new size; hWndInsertAfter is ignored when SWP_NOZORDER is passed.
            /// </summary>
            [DllImport("User32.dll")]
            public static extern Int32 SetWindowPos(IntPtr hWnd, Int32 hWndInsertAfter, Int32 x, Int32 y, Int32 cx, Int32 cy, Int32 wFlags);


            [StructLayoutAttribute(LayoutKind.Sequential)]
            public struct BITMAPINFOHEADER
            {
                [MarshalAs(UnmanagedType.I4)] public Int32 biSize;
                /// <summary>
                /// biWidth and biHeight are the only fields WebCam reads or changes; they size
                /// every Image built in FrameCallBack.
                /// </summary>
                [MarshalAs(UnmanagedType.I4)] public Int32 biWidth;
                [MarshalAs(UnmanagedType.I4)] public Int32 biHeight;
                [MarshalAs(UnmanagedType.I2)] public Int16 biPlanes;
                [MarshalAs(UnmanagedType.I2)] public Int16 biBitCount;
                [MarshalAs(UnmanagedType.I4)] public Int32 biCompression;
                [MarshalAs(UnmanagedType.I4)] public Int32 biSizeImage;
                [MarshalAs(UnmanagedType.I4)] public Int32 biXPelsPerMeter;
                [MarshalAs(UnmanagedType.I4)] public Int32 biYPelsPerMeter;
                [MarshalAs(UnmanagedType.I4)] public Int32 biClrUsed;
                [MarshalAs(UnmanagedType.I4)] public Int32 biClrImportant;
            }
            [StructLayoutAttribute(LayoutKind.Sequential)]
            public struct BITMAPINFO
            {
                [MarshalAs(UnmanagedType.Struct)] public BITMAPINFOHEADER bmiHeader;
                /// <summary>
                /// Marshalled inline as 1024 Int32 values, so the structure size reported to the
                /// format messages includes this array.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)] public Int32[] bmiColors;
            }



        }

    }
}
