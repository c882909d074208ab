/*
 * Holds the state of one sensor: its identity, display settings and a timed alert window. Setting
 * AlertDuration to a positive number of seconds starts the window, marks the sensor active and
 * resets its radius to zero. Reading AlertDuration gives the seconds left, and Template falls back
 * to a default when it is unset.
 */
using System;
using System.Xml.Serialization;
using Cairo;
using Gdk;
using MyLCDDisplay;

namespace ad2usbgui
{
  public class Sensor
  {
    uint m_SerialNumber;
    int[] m_Coords;
    int m_radius;
    Cairo.Color m_alert_color;
    Cairo.Color m_restore_color;
    DateTime m_alert_till;
    bool m_active;
    string m_Template;
    string m_Name;
    string m_Type;
    string m_Layout;
    string m_Data;

    public Sensor()
    {
      RADIUS = 0;
      Layout = "radar";
      // Alert starts as pure red and restore as pure green, with components in the 0-to-1 range
      // that Cairo uses.
      AlertCOLOR = new Cairo.Color(1, 0, 0);
      RestoreCOLOR = new Cairo.Color(0, 1, 0);
      m_active = false;
      m_Type = String.Empty;
      m_SerialNumber = 0;
    }
    public string Template
    {
      get
      {
        // Null and empty both fall back to "std", so a sensor with no template set still resolves
        // to one.
        if (String.IsNullOrEmpty(m_Template))
        {
          return "std";
        }
        else
          return m_Template;
      }
      set
      {
        m_Template = value;
      }
    }
    public uint SerialNumber
    {
      get
      {
        return m_SerialNumber;
      }
      set
      {
        m_SerialNumber = value;
      }
    }
    public string Type
    {
      get
      {
        return m_Type;
      }
      set
      {
        m_Type = value;
      }
    }
    public string Name
    {
      get
      {
        return m_Name;
      }
      set
      {
        m_Name = value;
      }
    }
    public bool Active
    {
      get
      {
        return m_active;
      }
      set
      {
        m_active = value;
      }
    }
    public string Layout
    {
      get
      {
        return m_Layout;
      }
      set
      {
        m_Layout = value;
      }
    }
    public string Data
    {
      get
      {
        return m_Data;
      }
      set
      {
        m_Data = value;
      }
    }
    public int[] Coords
    {
      get
      {
        return m_Coords;
      }
      set
      {
        m_Coords = value;
      }
    }
    public int RADIUS
    {
      get { return m_radius; }
      set { m_radius = value; }
    }
    public Cairo.Color AlertCOLOR
    {
      get { return m_alert_color; }
      set { m_alert_color = value; }
    }
    public Cairo.Color RestoreCOLOR
    {
      get { return m_restore_color; }
      set { m_restore_color = value; }
    }
    /// <summary>
    /// Reads back the whole seconds left. Once the window has passed, or before any alert, it is
    /// zero or negative (held within int's range).
    /// </summary>
    public int AlertDuration
    {
      get
      {
        TimeSpan ts;
        ts = m_alert_till - DateTime.Now;
        // TotalSeconds is a double, so the cast truncates toward zero: 2.7 seconds left reads as
        // 2, and -0.5 reads as 0.
        return (int)Math.Max(ts.TotalSeconds, int.MinValue);
      }
      set
      {
        // Zero or negative values are ignored, leaving any running window, Active and RADIUS
        // unchanged; with 30, the window ends 30 seconds from now.
        if (value > 0)
        {
          m_alert_till = DateTime.Now;
          m_alert_till = m_alert_till.AddSeconds(value);
          Active = true;
          RADIUS = 0;
        }
      }
    }
  }
}
