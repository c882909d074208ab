/*
 * Lets the user edit a 32-bit mask as a 4-by-8 grid of toggle buttons labelled with addresses 0 to
 * 31. The constructor builds the widgets and then unpacks the incoming mask into the buttons. When
 * the dialog responds, OnResponse packs the buttons back into newmask, or restores the original
 * mask on anything but OK, and then destroys the dialog. getmask hands the result to the caller
 * afterwards. Mask bytes map to grid rows in reverse order: the low byte fills the bottom row
 * (addresses 24–31) and the high byte the top row (addresses 0–7). A bit's position within its
 * byte gives the column.
 */
using Gdk;

namespace ad2usbgui
{
public class KeypadBitMaskInput : Gtk.Dialog
{
	cQuantumFoam myqf;
	/// <summary>
	/// savemask keeps the mask passed in so a non-OK response can hand it back unchanged. newmask
	/// holds the result and stays 0 until a response arrives.
	/// </summary>
	uint savemask, newmask;

	private Gtk.Table table1;
	private Gtk.ToggleButton togglebutton1;
	private Gtk.ToggleButton togglebutton10;
	private Gtk.ToggleButton togglebutton11;
	private Gtk.ToggleButton togglebutton12;
	private Gtk.ToggleButton togglebutton13;
	private Gtk.ToggleButton togglebutton14;
	private Gtk.ToggleButton togglebutton15;
	private Gtk.ToggleButton togglebutton16;
	private Gtk.ToggleButton togglebutton17;
	private Gtk.ToggleButton togglebutton18;
	private Gtk.ToggleButton togglebutton19;
	private Gtk.ToggleButton togglebutton2;
	private Gtk.ToggleButton togglebutton20;
	private Gtk.ToggleButton togglebutton21;
	private Gtk.ToggleButton togglebutton22;
	private Gtk.ToggleButton togglebutton23;
	private Gtk.ToggleButton togglebutton24;
	private Gtk.ToggleButton togglebutton25;
	private Gtk.ToggleButton togglebutton26;
	private Gtk.ToggleButton togglebutton27;
	private Gtk.ToggleButton togglebutton28;
	private Gtk.ToggleButton togglebutton29;
	private Gtk.ToggleButton togglebutton3;
	private Gtk.ToggleButton togglebutton30;
	private Gtk.ToggleButton togglebutton31;
	private Gtk.ToggleButton togglebutton32;
	private Gtk.ToggleButton togglebutton4;
	private Gtk.ToggleButton togglebutton5;
	private Gtk.ToggleButton togglebutton6;
	private Gtk.ToggleButton togglebutton7;
	private Gtk.ToggleButton togglebutton8;
	private Gtk.ToggleButton togglebutton9;
	private Gtk.Button buttonCancel;
	private Gtk.Button buttonOk;

	/// <summary>
	/// Stores the caller's mask, builds the grid, then sets each toggle from one bit of the mask.
	/// </summary>
	public KeypadBitMaskInput(cQuantumFoam qf, uint currentmask)
	{
		this.myqf = qf;
		savemask = currentmask;
		// Build must run first because it is what creates the button fields; setting Active before
		// it would dereference null.
		this.Build();

		// Bits are consumed lowest first by testing bit 0 and shifting right. Bits 0–7 go to
		// addresses 24–31, 8–15 to 16–23, 16–23 to 8–15 and 24–31 to 0–7. Example: 0x01000001
		// turns on address 24 (bottom left, from bit 0) and address 0 (top left, from bit 24).
		togglebutton25.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton26.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton27.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton28.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton29.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton30.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton31.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton32.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton17.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton18.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton19.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton20.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton21.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton22.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton23.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton24.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton9.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton10.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton11.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton12.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton13.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton14.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton15.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton16.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		// The last eight bits, 24–31, land on the top row, addresses 0 to 7.
		togglebutton1.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton2.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton3.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton4.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton5.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton6.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton7.Active = (currentmask & 0x01) > 0 ? true:false;
		currentmask >>= 1;
		togglebutton8.Active = (currentmask & 0x01) > 0 ? true:false;
	}
	
	/// <summary>
	/// Returns whatever OnResponse stored, so read it only after the dialog has responded; before
	/// that it is 0.
	/// </summary>
	public uint getmask( ) {
		return newmask;
	}
	/// <summary>
	/// Runs once per response and turns the grid into newmask, then tears the dialog down.
	/// </summary>
	protected virtual void OnResponse (object o, Gtk.ResponseArgs args) {
		if( args.ResponseId == Gtk.ResponseType.Ok ) {

			// Buttons are ORed in from the highest bit down. Each value enters at bit 0 and the
			// shifts that follow push it up, 31 shifts in all, so togglebutton8 ends at bit 31 and
			// togglebutton25 at bit 0. This is the exact inverse of the constructor's unpacking,
			// so an untouched grid gives back the original mask.
			uint ne = 0x00;

			ne |= (uint) ( togglebutton8.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton7.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton6.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton5.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton4.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton3.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton2.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton1.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton16.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton15.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton14.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton13.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton12.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton11.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton10.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton9.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton24.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton23.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton22.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton21.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton20.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton19.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton18.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton17.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton32.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton31.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton30.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton29.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton28.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton27.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton26.Active ? 0x01:0x00 );
			ne <<= 1;
			ne |= (uint) ( togglebutton25.Active ? 0x01:0x00 );

			newmask = ne;
		} else {
			// Cancel, closing the window, or any other non-OK response keeps the caller's original
			// mask.
			newmask = savemask;
		}
		// The dialog destroys itself on every response, so its buttons cannot be read afterwards;
		// only newmask remains, through getmask.
		this.Destroy ();
	}

	/// <summary>
	/// Creates one 40×40 toggle for a zero-based address and places it in the table cell that
	/// address selects.
	/// </summary>
	Gtk.ToggleButton AddAddressButton (uint address) {
		Gtk.ToggleButton button = new Gtk.ToggleButton ();
		button.WidthRequest = 40;
		button.HeightRequest = 40;
		button.CanFocus = true;
		// The name uses the one-based field numbering while the label shows the zero-based
		// address, so togglebutton1 is labelled 0.
		button.Name = "togglebutton" + (address + 1);
		button.UseUnderline = true;
		button.Label = Mono.Unix.Catalog.GetString (address.ToString ());
		table1.Add (button);
		Gtk.Table.TableChild child = (Gtk.Table.TableChild) table1 [button];
		// The row is address/8 and the column is address%8. For example, address 13 lands at row
		// 1, column 5, and address 31 at row 3, column 7.
		child.TopAttach = address / 8;
		child.BottomAttach = address / 8 + 1;
		child.LeftAttach = address % 8;
		child.RightAttach = address % 8 + 1;
		child.XOptions = Gtk.AttachOptions.Fill;
		child.YOptions = Gtk.AttachOptions.Fill;
		return button;
	}

	/// <summary>
	/// Sets up the window, fills the grid with 32 address buttons and adds Cancel and OK. It shows
	/// the dialog and then connects the response handler.
	/// </summary>
	protected virtual void Build () {
		Stetic.Gui.Initialize (this);
		this.Name = "ad2usbgui.KeypadBitMaskInput";
		this.Title = Mono.Unix.Catalog.GetString ("Select Addresses");
		this.Icon = Gdk.Pixbuf.LoadFromResource ("BrileRel-1.ico");
		this.WindowPosition = Gtk.WindowPosition.CenterOnParent;

		Gtk.VBox vbox = this.VBox;
		vbox.Name = "dialog1_VBox";
		vbox.BorderWidth = 2;

		// Four rows of eight columns hold exactly the addresses 0 to 31 that AddAddressButton
		// places.
		table1 = new Gtk.Table (4, 8, false);
		table1.Name = "table1";
		table1.RowSpacing = 6;
		table1.ColumnSpacing = 6;

		// Each field togglebuttonN is the button for address N−1. The call order does not affect
		// the layout because AddAddressButton sets every cell position explicitly.
		togglebutton1 = AddAddressButton (0);
		togglebutton10 = AddAddressButton (9);
		togglebutton11 = AddAddressButton (10);
		togglebutton12 = AddAddressButton (11);
		togglebutton13 = AddAddressButton (12);
		togglebutton14 = AddAddressButton (13);
		togglebutton15 = AddAddressButton (14);
		togglebutton16 = AddAddressButton (15);
		togglebutton17 = AddAddressButton (16);
		togglebutton18 = AddAddressButton (17);
		togglebutton19 = AddAddressButton (18);
		togglebutton2 = AddAddressButton (1);
		togglebutton20 = AddAddressButton (19);
		togglebutton21 = AddAddressButton (20);
		togglebutton22 = AddAddressButton (21);
		togglebutton23 = AddAddressButton (22);
		togglebutton24 = AddAddressButton (23);
		togglebutton25 = AddAddressButton (24);
		togglebutton26 = AddAddressButton (25);
		togglebutton27 = AddAddressButton (26);
		togglebutton28 = AddAddressButton (27);
		togglebutton29 = AddAddressButton (28);
		togglebutton3 = AddAddressButton (2);
		togglebutton30 = AddAddressButton (29);
		togglebutton31 = AddAddressButton (30);
		togglebutton32 = AddAddressButton (31);
		togglebutton4 = AddAddressButton (3);
		togglebutton5 = AddAddressButton (4);
		togglebutton6 = AddAddressButton (5);
		togglebutton7 = AddAddressButton (6);
		togglebutton8 = AddAddressButton (7);
		togglebutton9 = AddAddressButton (8);

		vbox.Add (table1);
		// The grid goes first in the dialog's box and keeps its natural size instead of
		// stretching.
		Gtk.Box.BoxChild tableChild = (Gtk.Box.BoxChild) vbox [table1];
		tableChild.Position = 0;
		tableChild.Expand = false;
		tableChild.Fill = false;

		Gtk.HButtonBox actionArea = this.ActionArea;
		actionArea.Name = "dialog1_ActionArea";
		actionArea.Spacing = 10;
		actionArea.BorderWidth = 5;
		actionArea.LayoutStyle = Gtk.ButtonBoxStyle.End;

		buttonCancel = new Gtk.Button ();
		buttonCancel.CanDefault = true;
		buttonCancel.CanFocus = true;
		buttonCancel.Name = "buttonCancel";
		buttonCancel.UseStock = true;
		buttonCancel.UseUnderline = true;
		buttonCancel.Label = "gtk-cancel";
		// Registering the buttons as action widgets makes a click raise Response with the given
		// ResponseType, which OnResponse tests for Ok.
		this.AddActionWidget (buttonCancel, Gtk.ResponseType.Cancel);
		Gtk.ButtonBox.ButtonBoxChild cancelChild = (Gtk.ButtonBox.ButtonBoxChild) actionArea [buttonCancel];
		cancelChild.Expand = false;
		cancelChild.Fill = false;

		buttonOk = new Gtk.Button ();
		buttonOk.CanDefault = true;
		buttonOk.CanFocus = true;
		buttonOk.Name = "buttonOk";
		buttonOk.UseStock = true;
		buttonOk.UseUnderline = true;
		buttonOk.Label = "gtk-ok";
		this.AddActionWidget (buttonOk, Gtk.ResponseType.Ok);
		Gtk.ButtonBox.ButtonBoxChild okChild = (Gtk.ButtonBox.ButtonBoxChild) actionArea [buttonOk];
		// Position 1 places OK after Cancel in the end-aligned action area.
		okChild.Position = 1;
		okChild.Expand = false;
		okChild.Fill = false;

		if (this.Child != null) {
			this.Child.ShowAll ();
		}
		this.DefaultWidth = 370;
		this.DefaultHeight = 247;
		// The dialog becomes visible here, before the constructor has set the toggles from the
		// mask, and the response handler is connected only after showing.
		this.Show ();
		this.Response += new Gtk.ResponseHandler (this.OnResponse);
	}
}
}
