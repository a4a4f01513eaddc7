/*
 * Stand-in for the native WELRORA.Communications.dll (the company's Windows USB library for
 * Microchip-based devices, vid_04d8, and its CRC helper), which is not in the code base.
 * WELRORA.CommunicationsManaged (part 038) calls it through DllImport. This machine has no such
 * USB device: the stand-in finds none, opens none and moves no bytes. GetCRC_16 computes the
 * Microchip CRC-16 (the same one as WELRORA.UtilsManaged.UtilsCRC.GetCRC_16 with start value 0).
 * Built only off Windows, as libWELRORA.Communications.so, which Mono loads for the DllImport
 * name "WELRORA.Communications.dll".
 */
#include <stdint.h>

typedef uint16_t wchar16; /* the marshaller passes LPWStr as UTF-16 */

/* Number of attached devices whose "vid_xxxx&pid_xxxx" matches: none are attached here. */
int UsbGetNumberOfDevicesWithMatchingVidPid(const wchar16 *vid_pid)
{
    (void)vid_pid;
    return 0;
}

/* Opens device number deviceId with that vid/pid on the pipe: there is none, so no handle. */
void *UsbInit(const wchar16 *vid_pid, int deviceId, const wchar16 *pipeName)
{
    (void)vid_pid; (void)deviceId; (void)pipeName;
    return 0;
}

/* No handle is ever handed out, so there is nothing to close. */
int UsbClose(void *handle)
{
    (void)handle;
    return 0;
}

int UsbReadFile(void *handle, uint8_t *buffer, int n, int *read)
{
    (void)handle; (void)buffer; (void)n;
    *read = 0;
    return 0;
}

int UsbWriteFile(void *handle, const uint8_t *buffer, int n, int *written)
{
    (void)handle; (void)buffer; (void)n;
    *written = 0;
    return 0;
}

/* CRC-16 over the first n bytes, a nibble at a time, low nibble first. */
uint16_t GetCRC_16(const uint8_t *bytes, int n)
{
    static const uint16_t table[16] = {
        0x0000, 0xCC01, 0xD801, 0x1400, 0xF001, 0x3C00, 0x2800, 0xE401,
        0xA001, 0x6C00, 0x7800, 0xB401, 0x5000, 0x9C01, 0x8801, 0x4400 };
    uint16_t crc = 0;
    int i;
    for (i = 0; i < n; i++)
    {
        uint8_t b = bytes[i];
        crc = (uint16_t)((crc >> 4) ^ table[crc & 0xF] ^ table[b & 0xF]);
        crc = (uint16_t)((crc >> 4) ^ table[crc & 0xF] ^ table[(b >> 4) & 0xF]);
    }
    return crc;
}
