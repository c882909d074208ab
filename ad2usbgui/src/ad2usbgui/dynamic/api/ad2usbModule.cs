/*
 * Contract a loaded module implements to report its metadata and initialize.
 */
using System;

namespace ad2usbgui.dynamic.api {
    public interface ad2usbModule  {
        String getName();
        String getVersion();
        String getDescription();
        int init(Object mywindow);
    }
}
