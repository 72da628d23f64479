/*
 * Stand-in for winscard.dll (PC/SC) and the HID reader with its card: a device is not rebuilt.
 * It exports the PC/SC functions that Jalnovel.RFID.Driver calls, with their Windows
 * signatures, and serves one reader. While the card image file exists (the path in the
 * environment variable WINSCARD_CARD_IMAGE, else card.bin in the working folder) a MIFARE
 * Classic 1K card lies on the reader: the file holds its 64 blocks of 16 bytes, and the UID is
 * the first four bytes of block 0. The card answers the reader's storage-card commands (get UID,
 * load key, authenticate against the sector trailer's key A or B, read binary, update binary),
 * keeps to the access bits of each sector trailer, and keeps what is written in the file.
 * Built as libwinscard.so, which Mono loads for DllImport("winscard.dll").
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SCARD_S_SUCCESS 0
#define SCARD_E_INVALID_HANDLE ((int32_t)0x80100003)
#define SCARD_E_INSUFFICIENT_BUFFER ((int32_t)0x80100008)
#define SCARD_E_NO_SMARTCARD ((int32_t)0x8010000C)
#define SCARD_W_REMOVED_CARD ((int32_t)0x80100069)

#define BLOCKS 64
#define KEY_SLOTS 32

static const char READER[] = "Stand-in HID Reader 0";
static uint8_t keys[KEY_SLOTS][6];
static int key_loaded[KEY_SLOTS];
static uint8_t card[BLOCKS][16];
static uint8_t connected_uid[4];
static uintptr_t connected_handle;
static int auth_sector = -1;
static int auth_key; /* 1 key A, 2 key B */

static const char *image_path(void)
{
    const char *path = getenv("WINSCARD_CARD_IMAGE");
    return path && *path ? path : "card.bin";
}

static int load_card(void)
{
    FILE *f = fopen(image_path(), "rb");
    if (!f)
        return 0;
    size_t n = fread(card, 1, sizeof card, f);
    fclose(f);
    return n == sizeof card;
}

static void save_card(void)
{
    FILE *f = fopen(image_path(), "wb");
    if (f)
    {
        fwrite(card, 1, sizeof card, f);
        fclose(f);
    }
}

/* Access condition C1 C2 C3 (as a number 0..7) of block b (0..3) of a sector. */
static int condition(int sector, int b)
{
    const uint8_t *t = card[sector * 4 + 3];
    return (((t[7] >> (4 + b)) & 1) << 2) | (((t[8] >> b) & 1) << 1) | ((t[8] >> (4 + b)) & 1);
}

/* Key B is readable, and so serves no authentication, under trailer conditions 000, 010, 001. */
static int key_b_readable(int sector)
{
    int c = condition(sector, 3);
    return c == 0 || c == 2 || c == 1;
}

/* Who (1 key A, 2 key B, 3 both) may read or write a data block under each condition. */
static const int DATA_READ[8] = {3, 3, 3, 2, 3, 2, 3, 0};
static const int DATA_WRITE[8] = {3, 0, 0, 2, 2, 0, 2, 0};
/* Sector trailer: key A write, access bits read, access bits write, key B read, key B write. */
static const int TRAILER[8][5] = {
    {1, 1, 0, 1, 1}, {1, 1, 1, 1, 1}, {0, 1, 0, 1, 0}, {2, 3, 2, 0, 2},
    {2, 3, 0, 0, 2}, {0, 3, 2, 0, 0}, {0, 3, 0, 0, 0}, {0, 3, 0, 0, 0}};

static int answer(uint8_t *out, int32_t *len, const uint8_t *data, int n, uint16_t sw)
{
    if (*len < n + 2)
        return SCARD_E_INSUFFICIENT_BUFFER;
    if (n)
        memcpy(out, data, n);
    out[n] = sw >> 8;
    out[n + 1] = sw & 0xFF;
    *len = n + 2;
    return SCARD_S_SUCCESS;
}

static int authenticate(int block, int key_type, int slot)
{
    int sector = block / 4;
    const uint8_t *t;
    auth_sector = -1;
    if (block >= BLOCKS || slot >= KEY_SLOTS || !key_loaded[slot])
        return 0;
    t = card[sector * 4 + 3];
    if (key_type == 0x60 && memcmp(keys[slot], t, 6) == 0)
        auth_key = 1;
    else if (key_type == 0x61 && !key_b_readable(sector) && memcmp(keys[slot], t + 10, 6) == 0)
        auth_key = 2;
    else
        return 0;
    auth_sector = sector;
    return 1;
}

static uint16_t read_block(int block, uint8_t *data)
{
    int sector = block / 4, c;
    if (block >= BLOCKS || auth_sector != sector)
        return 0x6982;
    c = condition(sector, block % 4);
    if (block % 4 != 3)
    {
        if (!(DATA_READ[c] & auth_key))
            return 0x6982;
        memcpy(data, card[block], 16);
        return 0x9000;
    }
    memset(data, 0, 16);
    if (TRAILER[c][1] & auth_key)
        memcpy(data + 6, card[block] + 6, 4);
    if (TRAILER[c][3] & auth_key)
        memcpy(data + 10, card[block] + 10, 6);
    return 0x9000;
}

static uint16_t write_block(int block, const uint8_t *data)
{
    int sector = block / 4, c;
    if (block == 0 || block >= BLOCKS || auth_sector != sector)
        return 0x6982;
    c = condition(sector, block % 4);
    if (block % 4 != 3)
    {
        if (!(DATA_WRITE[c] & auth_key))
            return 0x6982;
        memcpy(card[block], data, 16);
    }
    else
    {
        uint8_t t[16];
        memcpy(t, card[block], 16);
        if (TRAILER[c][0] & auth_key)
            memcpy(t, data, 6);
        if (TRAILER[c][2] & auth_key)
            memcpy(t + 6, data + 6, 4);
        if (TRAILER[c][4] & auth_key)
            memcpy(t + 10, data + 10, 6);
        memcpy(card[block], t, 16);
    }
    save_card();
    return 0x9000;
}

int32_t SCardEstablishContext(uint32_t scope, const void *r1, const void *r2, uintptr_t *context)
{
    *context = 1;
    return SCARD_S_SUCCESS;
}

int32_t SCardReleaseContext(uintptr_t context)
{
    return SCARD_S_SUCCESS;
}

int32_t SCardListReadersW(uintptr_t context, const uint16_t *groups, uint16_t *readers, uint32_t *length)
{
    uint32_t needed = sizeof READER + 1;
    if (readers && *length < needed)
        return SCARD_E_INSUFFICIENT_BUFFER;
    if (readers)
    {
        for (uint32_t i = 0; i < sizeof READER; i++)
            readers[i] = (uint8_t)READER[i];
        readers[needed - 1] = 0;
    }
    *length = needed;
    return SCARD_S_SUCCESS;
}

int32_t SCardConnectW(uintptr_t context, const uint16_t *reader, uint32_t share, uint32_t protocols, uintptr_t *handle, uint32_t *active)
{
    *handle = 0;
    if (!load_card())
        return SCARD_E_NO_SMARTCARD;
    memcpy(connected_uid, card[0], 4);
    *handle = ++connected_handle + 0x100;
    *active = 2;
    auth_sector = -1;
    return SCARD_S_SUCCESS;
}

int32_t SCardDisconnect(uintptr_t handle, uint32_t disposition)
{
    return SCARD_S_SUCCESS;
}

int32_t SCardBeginTransaction(uintptr_t handle)
{
    return SCARD_S_SUCCESS;
}

int32_t SCardEndTransaction(uintptr_t handle, uint32_t disposition)
{
    return SCARD_S_SUCCESS;
}

int32_t SCardTransmit(uintptr_t handle, const void *send_pci, const uint8_t *apdu, int32_t n, void *recv_pci, uint8_t *out, int32_t *len)
{
    uint8_t data[16];
    if (handle != connected_handle + 0x100)
        return SCARD_E_INVALID_HANDLE;
    if (!load_card() || memcmp(connected_uid, card[0], 4) != 0)
        return SCARD_W_REMOVED_CARD;
    if (n < 5 || apdu[0] != 0xFF)
        return answer(out, len, NULL, 0, 0x6E00);
    switch (apdu[1])
    {
    case 0xCA: /* get UID */
        return answer(out, len, card[0], 4, 0x9000);
    case 0x82: /* load key into slot P2 */
        if (n < 11 || apdu[3] >= KEY_SLOTS)
            return answer(out, len, NULL, 0, 0x6A82);
        memcpy(keys[apdu[3]], apdu + 5, 6);
        key_loaded[apdu[3]] = 1;
        return answer(out, len, NULL, 0, 0x9000);
    case 0x86: /* general authenticate: 01 00 block key-type key-slot */
        if (n < 10)
            return answer(out, len, NULL, 0, 0x6700);
        return answer(out, len, NULL, 0, authenticate(apdu[7], apdu[8], apdu[9]) ? 0x9000 : 0x6300);
    case 0xB0: /* read binary */
    {
        uint16_t sw = read_block(apdu[3], data);
        return answer(out, len, data, sw == 0x9000 ? 16 : 0, sw);
    }
    case 0xD6: /* update binary */
        if (n < 21)
            return answer(out, len, NULL, 0, 0x6700);
        return answer(out, len, NULL, 0, write_block(apdu[3], apdu + 5));
    }
    return answer(out, len, NULL, 0, 0x6D00);
}
