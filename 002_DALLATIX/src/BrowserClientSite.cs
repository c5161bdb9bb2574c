using System;
using System.Runtime.InteropServices;

using Microsoft.Win32;
using System.Windows.Forms;
using System.Windows.Forms.Design;

// for an AxWindowsFormsHost just as with anything else that supports the IOleClientSite interface
// you just need to implement IOleClientSite and IDocHostUIHandler
// then override the ambients, such as dlcontrol_download
// there is no need to call DoVerb because you only care to make the OC inactive (not the client site - which you keep there to keep the ambients)
namespace DALLATIX
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BrowserClientSite : IOleClientSite, IDocHostUIHandler
    {
        //this is a standard IE control that needs Host support for some of it's functions when rendering
        //the codes are not included in the enums so we will have to use the numbers
        const int DISPID_AMBIENT_DLCONTROL = -5512;

        //we will need to force .NET to provide a more low level error code so we can emulate IE behavior accordingly
        const int E_NOTIMPL = unchecked((int)0x80004001);
        
        private HTMLViewer viewer;
        private System.Object obj;
        
        /// <summary>
        /// allowDownloadsSet tells the default apart from an explicit false. Until the
        /// AllowDownloads setter has run, downloads are treated as allowed.
        /// </summary>
        private bool allowDownloads, allowDownloadsSet, secure, allowScripts;
        
        public BrowserClientSite (HTMLViewer v)
        {
            viewer = v;
            obj = viewer.Browser.ActiveXInstance;

            allowDownloads = false;
            allowDownloadsSet = false;
            secure = false;
            allowScripts = true;
            ((IOleObject)obj).SetClientSite ((IOleClientSite)this); //ABSOLUTELY NECESSARY to call this exact function with no modifications and with NO DoVerb or other calls
        }


        #region Public properties

        // AllowDownloads property
        public bool AllowDownloads
        {
            set
            {
                allowDownloads = value;
                allowDownloadsSet = true;
                ((IOleControl)obj).OnAmbientPropertyChange(DISPID_AMBIENT_DLCONTROL); //ABSOLUTELY NECESSARY
            }
            get
            {
                return allowDownloads;
            }
        }

        // Secure (SSL certificate) property
        public bool Secure
        {
            set
            {
                secure = value;
                ((IOleControl)obj).OnAmbientPropertyChange(DISPID_AMBIENT_DLCONTROL); //ABSOLUTELY NECESSARY
            }
            get
            {
                return secure;
            }
        }

        // Scripting property
        public bool AllowScripts
        {
            set
            {
                allowScripts = value;
                ((IOleControl)obj).OnAmbientPropertyChange(DISPID_AMBIENT_DLCONTROL); //ABSOLUTELY NECESSARY
            }
            get
            {
                return allowScripts;
            }
        }

        #endregion


        //
        // IOleClientSite
        //
        [DispId(DISPID_AMBIENT_DLCONTROL)]
        public virtual int IDispatch_Invoke_Handler()
        {
            // The first query made before AllowDownloads is set turns downloads on permanently,
            // until the setter is called.
            if (!allowDownloadsSet)
                allowDownloads = true;

            BrowserOptions opt;
            if (allowDownloads)
                opt = (BrowserOptions.Images | BrowserOptions.Videos | BrowserOptions.BackgroundSounds);
            else
                opt = (BrowserOptions.IgnoreCache | BrowserOptions.NoActiveXDownload | BrowserOptions.AlwaysOffline);
            if (secure)
                opt |= (BrowserOptions.NoJava | BrowserOptions.DontRunActiveX);
            if (!allowScripts)
                opt |= BrowserOptions.NoScripts;

            // Secure and no-script flags are added on top of either download set. They are only
            // ever added here, never cleared.
            return (int)opt;  
        }
        public int SaveObject()
        {
            return 0;
        }
        public int GetMoniker(int dwAssign, int dwWhichMoniker, out Object moniker)
        {
            moniker = (Object)this;
            return 0;
        }
        public int GetContainer(out Object container)
        {
            container = (Object)this;
            return 0;
        }
        public int ShowObject()
        {
            return 0;
        }
        public int OnShowWindow(int fShow)
        {
            return 0;
        }
        public int RequestNewObjectLayout()
        {
            return 0; 
        }
        

        //
        // IDocHostUIHandler
        //
        public int ShowContextMenu(UInt32 dwID, ref mshtml.tagPOINT ppt, object pcmdtReserved, object pdispReserved)
        {
            if (!viewer.ShowCustomMenu(ppt.x, ppt.y))
                return 1;
            else
                return 0;
        }

        // GetHostInfo (e.g. called by IE for <meta http-equiv="http-equiv" attributes)
        public void GetHostInfo(ref DOCHOSTUIINFO theHostUIInfo)
        {
            // Throwing E_NOTIMPL surfaces to the browser as that HRESULT, which makes it use its
            // defaults for every handler below.
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
        
        public void ShowUI(UInt32 dwID, IntPtr pActiveObject, IntPtr pCommandTarget, IntPtr pFrame, IntPtr pDoc)
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
        public void HideUI()
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
        public void UpdateUI()
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
        public void EnableModeless(int fEnable)
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
        public void OnDocWindowActivate(int fActivate)
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
        public void OnFrameWindowActivate(int fActivate)
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
        public void ResizeBorder(ref mshtml.tagRECT prcBorder, IntPtr pUIWindow, int fRameWindow)
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
        public int TranslateAccelerator(ref tagMSG lpMsg, ref System.Guid pguidCmdGroup, uint nCmdID)
        {
            // S_FALSE means the key was not handled, so the browser processes accelerators as
            // usual.
            return 1;
        }
        public void GetOptionKeyPath(ref String pchKey, uint dw)
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
        public void GetDropTarget(IntPtr pDropTarget, ref IntPtr ppDropTarget)
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
        public void GetExternal(ref Object ppDispatch)
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
        public void TranslateUrl(UInt32 dwTranslate, String pchURLIn, ref String ppchURLOut)
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
        public void FilterDataObject(IDataObject pDO, ref IDataObject ppDORet)
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }
    }
}
