/*
 * Win32 window message identifiers, without their WM_ prefix, stored as unsigned values for
 * comparison with incoming message numbers.
 */
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;

public enum WM : uint { SIZING = 532, NCPAINT = 133, WINDOWPOSCHANGING = 70,
                        WINDOWPOSCHANGED = 71, GETTEXT = 13, GETTEXTLENGTH = 14,
                        SHOWWINDOW = 24, ERASEBKGND = 20, NCCALCSIZE = 131,
                        QUERYUISTATE = 297}
