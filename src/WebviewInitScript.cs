/*
 * Drives one static WebViewObject that loads an HTML ad from a URL built from DeviceInfo fields,
 * and reads the messages the page sends back. prepareAdvert creates and initialises the web view
 * once, then loads the ad URL, first building it in a coroutine if it is still empty. Injected
 * JavaScript posts the page's HTML on load and turns alert arguments into messages. The message
 * callback sorts each one into close, empty or invalid ad, prepared ad, or a link to open, and
 * raises the matching event. showAdvert makes the view visible; Escape or a "close" message hides
 * it.
 */
using System;
using System.Collections;
using UnityEngine;
using Assets.Resources.Scripts.Controls;
using System.Collections.Generic;
using AssemblyCSharp;

public class WebviewInitScript : MonoBehaviour
{


    public delegate void error();
    public event error errorEvent;

    public delegate void successShowed();
    public event successShowed successShowedEvent;


    public delegate void advertNotFound();
    public event advertNotFound advertNotFoundEvent;

    public delegate void goToMarket();
    public event goToMarket goToMarketEvent;

    public delegate void close();
    public event close closeEvent;

    public delegate void advertPrepared();
    public event advertPrepared advertPreparedEvent;

    /// <summary>
    /// Static, so every instance of this script shares one web view, while each keeps its own
    /// AdvertURL.
    /// </summary>
    static WebViewObject webView;
    /// <summary>
    /// An empty value means the URL has not been built yet, and prepareAdvert checks for this.
    /// </summary>
    string AdvertURL = string.Empty;
    public bool isShowed
    {
        // False when no web view has been created.
        get { return webView != null && webView.GetVisibility(); }
    }

    void Update()
    {
        // GetKey is true on every frame the key is held; forceClose only hides the view, so
        // repeating it does no harm.
        if (Input.GetKey(KeyCode.Escape))
        {
            forceClose();
        }
    }
    /// <summary>
    /// Only hides the view. closeEvent is raised solely by a "close" message from the page.
    /// </summary>
    private void forceClose()
    {
        if (webView != null)
        {
            if (webView.GetVisibility())
            {
                webView.SetVisibility(false);
            }
        }
    }
    IEnumerator generateURL(Action onComplete)
    {
        var info = new DeviceInfo();
        // A fixed 2-second wait, so on the first prepare the URL loads at least 2 seconds after
        // prepareAdvert.
        yield return new WaitForSeconds(2);
        // Reset so that a repeated run does not append to an old URL.
        AdvertURL = string.Empty;
        AdvertURL += "http://203.0.113.10/dynamic/?";
        AdvertURL += "device=" + info.device;
        AdvertURL += "&mrgs_device_id=" + info.mrgs_device_id;
        AdvertURL += "&dpi=" + info.dpi;
        AdvertURL += "&operator_name=" + info.operator_name;
        AdvertURL += "&appbuild=" + info.appbuild;
        AdvertURL += "&app_lang=" + info.lang;
        AdvertURL += "&formats=" + info.formats;
        AdvertURL += "&connection_type=" + info.connection_type;
        AdvertURL += "&sim_operator_id=" + info.sim_operator_id;
        AdvertURL += "&appver=" + info.appver;
        AdvertURL += "&sim_loc=" + info.sim_loc;
        AdvertURL += "&lang=" + info.lang;
        AdvertURL += "&android_id=" + info.android_id;
        AdvertURL += "&advertising_id=" + info.advertising_id;
        AdvertURL += "&wifi=" + info.wifi;
        AdvertURL += "&operator_id=" + info.operator_id;
        AdvertURL += "&app=" + info.app;
        AdvertURL += "&slot_id=" + info.slot_id;
        AdvertURL += "&osver=" + info.osver;
        AdvertURL += "&timezone=" + info.timezone;
        AdvertURL += "&density=" + info.density;
        AdvertURL += "&advertising_tracking_enabled=" + info.advertising_tracking_enabled;
        AdvertURL += "&h=" + info.height;
        AdvertURL += "&manufacture=" + info.manufacture;
        AdvertURL += "&w=" + info.width;
        AdvertURL += "&os=" + info.os;
        AdvertURL += "&wifi1=" + info.wifi1;
        AdvertURL += "&connection=" + info.connection;
        AdvertURL += "&adman_ver=" + info.adman_ver;
        AdvertURL += "&htmlsupport=" + info.htmlsupport;
        AdvertURL += "&euname=" + info.euname;
        AdvertURL += "&version=" + info.version;
        // EscapeUriString escapes characters not allowed in a URI, such as spaces, but keeps ?, &
        // and =, so the query separators survive.
        AdvertURL = Uri.EscapeUriString(AdvertURL);
        // Runs only once the whole URL, with escaping, is finished.
        onComplete();
    }

    public void showAdvert()
    {
        if (webView != null)
        {
            // The view is made visible without checking whether advertPreparedEvent ever fired.
            webView.SetVisibility(true);
        }
        // Raised even when webView is null, so this event does not confirm that anything was
        // displayed.
        if (successShowedEvent != null)
        {
            successShowedEvent();
        }
    }
    public void prepareAdvert()
    {
        if (webView == null)
        {
            // Created on a new GameObject only once; later calls reuse it.
            webView = new GameObject("WebViewObject").AddComponent<WebViewObject>();

            webView.Init(
                             msg =>
                             {
                                 // Messages are lowercased and stripped of quotes and brackets to
                                 // match the JSON array from the alert override. For example,
                                 // alert("close") sends ["close"], which trims to "close".
                                 if (msg.ToString().ToLower().Trim(new[] { '"', '[', ']' }) == "close")
                                 {
                                     forceClose();

                                     if (closeEvent != null)
                                     {
                                         closeEvent();
                                     }
                                 }
                                 else
                                 {
                                     // An empty head and body, or "invalid params" anywhere in the
                                     // text, counts as no ad: the view is hidden and
                                     // advertNotFoundEvent is raised.
                                     if (msg.ToString().Trim(new[] { '"', '[', ']' }).ToLower() == "<head></head><body></body>" || msg.ToString().ToLower().Contains("invalid params"))
                                     {
                                         webView.SetVisibility(false);
                                         if (advertNotFoundEvent != null)
                                         {
                                             advertNotFoundEvent();
                                         }
                                     }
                                     else
                                     {
                                         // Any other message starting with <head> is the page HTML
                                         // posted by the load callback, and counts as a prepared
                                         // ad.
                                         if (msg.ToString().ToLower().StartsWith("<head>"))
                                         {
                                             if (!msg.ToString().ToLower().Contains("invalid params"))
                                             {
                                                 if (advertPreparedEvent != null)
                                                 {
                                                     advertPreparedEvent();
                                                 }
                                             }
                                         }
                                         else
                                         {
                                             // Any other text, such as an alert argument, is
                                             // treated as a link and opened by the OS. It keeps
                                             // its original case because only the trim is applied.
                                             Application.OpenURL(msg.ToString().Trim(new[] { '"', '[', ']' }));
                                             if (goToMarketEvent != null)
                                             {
                                                 goToMarketEvent();
                                             }
                                         }
                                     }
                                 }

                             },
                             false,
                             string.Empty,
                             msg =>
                             {
                                 // Raises errorEvent for any message this callback receives,
                                 // ignoring its text.
                                 if (errorEvent != null)
                                 {
                                     errorEvent();
                                 }
                             },
                             msg =>
                             {
                                 // After a page loads, sends the whole document's HTML back
                                 // through window.Unity.call. It reaches the first callback and is
                                 // sorted there.
                                 webView.EvaluateJS("if (location) window.Unity.call (document.documentElement.innerHTML.toString ());");

                                 // Replaces window.alert so that the page's alert arguments reach
                                 // Unity as a JSON array string.
                                 webView.EvaluateJS(@"
                  	window.alert = function() {
				    var args = Array.prototype.slice.call(arguments);
				    window.Unity&&window.Unity.call(JSON.stringify(args));
				}");
                             }, false
                                 );




        }
        // The first prepare builds the URL in a coroutine, which needs this component to be
        // active; later calls reload the URL already built.
        if (AdvertURL == string.Empty)
        {
            StartCoroutine(generateURL(() =>
            {
                // Uses the static webView, the object created above.
                webView.LoadURL(AdvertURL);
            }));
        }
        else
        {
            webView.LoadURL(AdvertURL);
        }

    }


}
