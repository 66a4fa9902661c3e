/* Stand-in for Windows' user32 keyboard input (keybd_event, MapVirtualKey): built with gcc into user32.dll.so,
   which .NET finds for DllImport("user32.dll"). Each key event is printed to standard output instead of typed. */
#include <stdio.h>
#include <stddef.h>

void keybd_event(unsigned char vk, unsigned char scan, unsigned int flags, size_t extra_info)
{
    printf("[user32] key 0x%02X scan 0x%02X %s\n", vk, scan, (flags & 0x0002) ? "up" : "down");
    fflush(stdout);
}

/* Scan codes (set 1) of a US keyboard, for the virtual keys that the mod can send; 0 where it knows none. */
unsigned int MapVirtualKey(unsigned int code, unsigned int map_type)
{
    static const unsigned char letters[26] = {
        0x1E, 0x30, 0x2E, 0x20, 0x12, 0x21, 0x22, 0x23, 0x17, 0x24, 0x25, 0x26, 0x32,
        0x31, 0x18, 0x19, 0x10, 0x13, 0x1F, 0x14, 0x16, 0x2F, 0x11, 0x2D, 0x15, 0x2C };
    static const unsigned char f13_to_f24[12] = {
        0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6A, 0x6B, 0x6C, 0x6D, 0x6E, 0x76 };
    if (map_type != 0) return 0; /* only MAPVK_VK_TO_VSC */
    if (code >= 'A' && code <= 'Z') return letters[code - 'A'];
    if (code == '0') return 0x0B;
    if (code >= '1' && code <= '9') return 0x02 + (code - '1');
    if (code >= 0x70 && code <= 0x79) return 0x3B + (code - 0x70); /* F1-F10 */
    if (code == 0x7A || code == 0x7B) return 0x57 + (code - 0x7A); /* F11, F12 */
    if (code >= 0x7C && code <= 0x87) return f13_to_f24[code - 0x7C];
    switch (code) {
        case 0x20: return 0x39; /* space */
        case 0x13: return 0x45; /* pause */
        case 0x91: return 0x46; /* scroll lock */
        case 0x2D: return 0x52; /* insert */
        case 0x2E: return 0x53; /* delete */
        case 0x24: return 0x47; /* home */
        case 0x23: return 0x4F; /* end */
        case 0x6A: return 0x37; /* numpad * */
        case 0x6B: return 0x4E; /* numpad + */
        case 0x6D: return 0x4A; /* numpad - */
        case 0x6F: return 0x35; /* numpad / */
        default: return 0;
    }
}
