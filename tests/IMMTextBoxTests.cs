/*
 * Drives IMMTextBox's IME events by playing the input method's part through Imm32 calls and
 * handing the control WM_IME_COMPOSITION messages directly. The test sets a composition string and
 * its reading, delivers one message, completes the composition and delivers a second one, then
 * checks the order and text of every event raised.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using BriraLio.IMMTextBox_ns;
using Xunit;

public class IMMTextBoxTests
{
    // The IME's side of the input context, through the Imm32 stand-in.
    [DllImport("Imm32.dll")]
    static extern bool ImmSetCompositionString(int hIMC, int dwIndex, byte[] lpComp, int dwCompLen, byte[] lpRead, int dwReadLen);

    [DllImport("Imm32.dll")]
    static extern bool ImmNotifyIME(int hIMC, int dwAction, int dwIndex, int dwValue);

    const int WM_IME_COMPOSITION = 0x010F, SCS_SETSTR = 0x9, NI_COMPOSITIONSTR = 0x15, CPS_COMPLETE = 0x1;

    static void Deliver(IMMTextBox box, int gcsFlags)
    {
        // The flags go in lParam, where Windows puts them for this message; wParam stays zero.
        Message m = Message.Create(box.Handle, WM_IME_COMPOSITION, IntPtr.Zero, (IntPtr)gcsFlags);
        // Mono's own handling after the events looks for its X input method's text and throws.
        Assert.Throws<NullReferenceException>(() => box.WindowTarget.OnMessage(ref m));
    }

    [Fact]
    public void CompositionAndResultEventsCarryTheImeStrings()
    {
        byte[] comp = Encoding.Default.GetBytes("かんじ"), read = Encoding.Default.GetBytes("ｶﾝｼﾞ");
        List<string> seen = new List<string>();
        using (IMMTextBox box = new IMMTextBox())
        {
            box.ImeCompositionHira += (s, e) => seen.Add("CompositionHira " + e.InputString);
            box.ImeCompositionKata += (s, e) => seen.Add("CompositionKata " + e.InputString);
            box.ImeCompositedHira += (s, e) => seen.Add("CompositedHira " + e.InputString);
            box.ImeCompositedKata += (s, e) => seen.Add("CompositedKata " + e.InputString);
            box.ImeInputText += (s, e) => seen.Add("InputText " + e.InputString);

            // The same context value, 1, goes to both Imm calls, so the completion acts on the
            // string set here.
            ImmSetCompositionString(1, SCS_SETSTR, comp, comp.Length, read, read.Length);
            Deliver(box, 0x8 | 0x1);
            ImmNotifyIME(1, NI_COMPOSITIONSTR, CPS_COMPLETE, 0);
            Deliver(box, 0x800 | 0x200);
        }
        // Within each message the reading's Kata event comes before the Hira one, and InputText
        // carries the reading, right after CompositedKata.
        Assert.Equal(new[] { "CompositionKata ｶﾝｼﾞ", "CompositionHira かんじ",
            "CompositedKata ｶﾝｼﾞ", "InputText ｶﾝｼﾞ", "CompositedHira かんじ" }, seen);
    }
}
