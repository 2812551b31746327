/*
 * Shared by the stand-ins for the maker's native link libraries (SerialLink64.c, UsbLink64.c):
 * the Watbus frame checks, the TCP connection to the device stand-in named by WATBUS_STANDIN
 * ("127.0.0.1:PORT" or "PORT"; always loopback) and the wait for one reply frame.
 */
#ifndef WATBUS_STANDIN_H
#define WATBUS_STANDIN_H

#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <poll.h>
#include <time.h>
#include <sys/socket.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <arpa/inet.h>

#define REPLY_TIMEOUT_MS 300

typedef void (*UpCall)(uint8_t *adu, uint8_t source, uint16_t size, int32_t frameStatus);

/* MS/TP header CRC-8 (x^8 + x^7 + 1) over bytes 2 to 6, from FF, sent inverted. */
static uint8_t header_crc(const uint8_t *frame)
{
    unsigned crc = 0xFF;
    for (int i = 2; i < 7; i++) {
        unsigned t = (crc ^ frame[i]) & 0xFF;
        t = t ^ (t << 1) ^ (t << 2) ^ (t << 3) ^ (t << 4) ^ (t << 5) ^ (t << 6) ^ (t << 7);
        crc = (t & 0xFE) ^ ((t >> 8) & 1);
    }
    return (uint8_t)~crc;
}

/* MS/TP data CRC: reflected CRC-16 (x^16 + x^12 + x^5 + 1) from FFFF, sent inverted. */
static uint16_t data_crc(const uint8_t *data, int size)
{
    unsigned crc = 0xFFFF;
    for (int i = 0; i < size; i++) {
        unsigned low = (crc & 0xFF) ^ data[i];
        crc = ((crc >> 8) ^ (low << 8) ^ (low << 3) ^ (low << 12) ^ (low >> 4) ^ (low & 0x0F) ^ ((low & 0x0F) << 7)) & 0xFFFF;
    }
    return (uint16_t)(crc ^ 0xFFFF);
}

static long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000L + t.tv_nsec / 1000000;
}

static int connect_standin(void)
{
    const char *address = getenv("WATBUS_STANDIN");
    if (address == NULL)
        return -1;
    const char *colon = strrchr(address, ':');
    struct sockaddr_in to;
    memset(&to, 0, sizeof to);
    to.sin_family = AF_INET;
    to.sin_port = htons((uint16_t)atoi(colon ? colon + 1 : address));
    to.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    int s = socket(AF_INET, SOCK_STREAM, 0), one = 1;
    if (s < 0)
        return -1;
    if (connect(s, (struct sockaddr *)&to, sizeof to) != 0) {
        close(s);
        return -1;
    }
    setsockopt(s, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    return s;
}

/* Reads count bytes before the deadline (a CLOCK_MONOTONIC time in ms); 0 on success. */
static int read_fully(int sock, uint8_t *buffer, int count, long deadline)
{
    while (count > 0) {
        struct pollfd p = { sock, POLLIN, 0 };
        long left = deadline - now_ms();
        if (left <= 0 || poll(&p, 1, (int)left) <= 0)
            return -1;
        ssize_t n = recv(sock, buffer, count, 0);
        if (n <= 0)
            return -1;
        buffer += n;
        count -= n;
    }
    return 0;
}

/* Waits for one checked frame and passes its ADU to UpCall, or reports a failure from the
   address the request went to. */
static void deliver_reply(int sock, UpCall upCall, uint8_t destination)
{
    uint8_t frame[8 + 512 + 2];
    long deadline = now_ms() + REPLY_TIMEOUT_MS;
    while (read_fully(sock, frame, 1, deadline) == 0) {
        if (frame[0] != 0x55 || read_fully(sock, frame + 1, 1, deadline) != 0 || frame[1] != 0xFF)
            continue;
        if (read_fully(sock, frame + 2, 6, deadline) != 0 || header_crc(frame) != frame[7])
            break;
        int size = (frame[5] << 8) | frame[6];
        if (size > 512 || read_fully(sock, frame + 8, size + 2, deadline) != 0)
            break;
        if (data_crc(frame + 8, size) != (frame[8 + size] | (frame[9 + size] << 8)))
            break;
        upCall(frame + 8, frame[4], (uint16_t)size, 0);
        return;
    }
    upCall(NULL, destination, 0, 1);
}

/* Drops whatever is waiting, so a reply that came too late cannot answer the next frame. */
static void drain(int sock)
{
    uint8_t stale[64];
    while (recv(sock, stale, sizeof stale, MSG_DONTWAIT) > 0)
        ;
}

#endif
