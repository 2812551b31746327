/*
 * Stands in for the maker's native USB link library (UsbLink64.dll). Built with
 * gcc -shared -fPIC as an ELF shared object under that name, so Usb.cs reaches it through its
 * DllImport. It lists one stand-in device, port 0, whose description holds "SN:", and instead of
 * driving the USB adapter it carries each frame over TCP to the device stand-in
 * (stubs/DeviceStandIn) at the address in the environment variable WATBUS_STANDIN,
 * "127.0.0.1:PORT" or just "PORT"; the host is always loopback.
 *
 * As the code expects: UsbLink_SendFrame gets the whole frame the managed code built
 * (55 FF type dest src lenHi lenLo hdrCRC ADU... crcLo crcHi) and sends it as it is;
 * UsbLink_ReadFrame, called after each send, waits for the reply to a frame that expects one
 * (type 05, or a broadcast) and hands its ADU to the UsbUpCall callback, or calls
 * UsbUpCall(NULL, destination, 0, 1) when none came in time.
 */
#include "WatbusStandIn.h"

typedef void (*UsbDeviceChanged)(uint8_t deviceAdded);

static const char description[] = "EZ-ZONE stand-in USB adapter SN:0001";
static int sock = -1;
static int enumerated;
static int replyExpected;
static uint8_t replyFrom;
static UpCall usbUpCall;

int16_t UsbLink_Init(uint8_t portName, uint8_t nodeAddress, UpCall fnUsbUpcall, UsbDeviceChanged fnUsbDeviceChanged)
{
    (void)nodeAddress;
    (void)fnUsbDeviceChanged;
    if (portName != 0 || sock >= 0)
        return 1;
    sock = connect_standin();
    if (sock < 0)
        return 2;
    usbUpCall = fnUsbUpcall;
    return 0;
}

int16_t UsbLink_SendFrame(uint8_t portName, uint8_t destination, uint8_t *frame, uint16_t size)
{
    if (portName != 0 || sock < 0 || size < 10)
        return 1;
    drain(sock);
    replyExpected = frame[2] == 0x05 || frame[3] == 0xFF;
    replyFrom = destination;
    return send(sock, frame, size, MSG_NOSIGNAL) == size ? 0 : 1;
}

int16_t UsbLink_ReadFrame(uint8_t portName)
{
    if (portName != 0 || sock < 0 || !replyExpected)
        return 0;
    replyExpected = 0;
    deliver_reply(sock, usbUpCall, replyFrom);
    return 0;
}

int16_t UsbLink_ClosePort(uint8_t portName)
{
    if (portName != 0 || sock < 0)
        return 1;
    shutdown(sock, SHUT_RDWR);
    close(sock);
    sock = -1;
    return 0;
}

/* 1 when the port can be opened: port 0 while it is not open. */
int16_t UsbLink_CanOpen(uint8_t portName)
{
    return portName == 0 && sock < 0 ? 1 : 0;
}

/* Fills one port description (UTF-16) per call: true for the one device, then false once. */
uint8_t UsbLink_EnumerateAvailablePorts(uint16_t *portDescription)
{
    if (enumerated) {
        enumerated = 0;
        return 0;
    }
    for (int i = 0; i < (int)sizeof description; i++)
        portDescription[i] = (uint8_t)description[i];
    enumerated = 1;
    return 1;
}
