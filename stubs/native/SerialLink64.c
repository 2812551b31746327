/*
 * Stands in for the maker's native serial link library (SerialLink64.dll). Built with
 * gcc -shared -fPIC as an ELF shared object under that name, so Serial.cs reaches it through its
 * DllImport. Instead of driving an RS-485 port it carries each frame over TCP to the device
 * stand-in (stubs/DeviceStandIn) at the address in the environment variable WATBUS_STANDIN,
 * "127.0.0.1:PORT" or just "PORT"; the host is always loopback.
 *
 * As the real library does, WatbusLink_Init starts a token loop on its own thread: each pass
 * offers the token through the TokenObtained callback, inside which the code calls
 * WatbusLink_SendFrame; when that frame expects a reply, the loop waits for it and hands it to
 * UpCall(adu, source, size, 0), or calls UpCall(NULL, destination, 0, 1) when none came in time.
 * The frame on the wire: 55 FF type dest src lenHi lenLo hdrCRC ADU... crcLo crcHi, type 05
 * expecting a reply, 06 not.
 */
#include <pthread.h>
#include "WatbusStandIn.h"

typedef uint8_t (*TokenObtained)(void);

static int sock = -1;
static pthread_t tokenThread;
static volatile int running;
static int openPort = -1;
static uint8_t nodeAddress;
static TokenObtained tokenObtained;
static UpCall upCall;
static int frameSent, replyExpected;
static uint8_t replyFrom;

/* No callback once UnInit has begun: the code has already torn down its receive side. */
static void up_call_while_running(uint8_t *adu, uint8_t source, uint16_t size, int32_t frameStatus)
{
    if (running)
        upCall(adu, source, size, frameStatus);
}

static void *token_loop(void *unused)
{
    (void)unused;
    while (running) {
        frameSent = 0;
        uint8_t transmitted = tokenObtained();
        if (!running)
            break;
        if (frameSent && replyExpected)
            deliver_reply(sock, up_call_while_running, replyFrom);
        else if (!transmitted)
            usleep(2000);
    }
    return NULL;
}

int16_t WatbusLink_Init(uint8_t portName, uint8_t address, TokenObtained fnTokenObtained, UpCall fnUpcall)
{
    if (running)
        return 1;
    sock = connect_standin();
    if (sock < 0)
        return 2;
    openPort = portName;
    nodeAddress = address;
    tokenObtained = fnTokenObtained;
    upCall = fnUpcall;
    running = 1;
    if (pthread_create(&tokenThread, NULL, token_loop, NULL) != 0) {
        running = 0;
        close(sock);
        return 3;
    }
    return 0;
}

int16_t WatbusLink_SendFrame(uint8_t destination, uint8_t *adu, uint16_t size, uint8_t expectingReply)
{
    uint8_t frame[8 + 512 + 2];
    if (sock < 0 || size > 512)
        return 1;
    drain(sock);
    frame[0] = 0x55;
    frame[1] = 0xFF;
    frame[2] = expectingReply ? 0x05 : 0x06;
    frame[3] = destination;
    frame[4] = nodeAddress;
    frame[5] = (uint8_t)(size >> 8);
    frame[6] = (uint8_t)size;
    frame[7] = header_crc(frame);
    memcpy(frame + 8, adu, size);
    uint16_t crc = data_crc(adu, size);
    frame[8 + size] = (uint8_t)crc;
    frame[9 + size] = (uint8_t)(crc >> 8);
    if (send(sock, frame, size + 10, MSG_NOSIGNAL) != size + 10)
        return 1;
    frameSent = 1;
    replyExpected = expectingReply;
    replyFrom = destination;
    return 0;
}

int16_t WatbusLink_UnInit(void)
{
    if (!running)
        return 0;
    running = 0;
    shutdown(sock, SHUT_RDWR);
    if (!pthread_equal(pthread_self(), tokenThread))
        pthread_join(tokenThread, NULL);
    close(sock);
    sock = -1;
    openPort = -1;
    return 0;
}

/* 1 when the port can be opened: any port but the one this library has open. */
int16_t WatbusLink_CanOpen(uint8_t portName)
{
    return running && portName == openPort ? 0 : 1;
}
