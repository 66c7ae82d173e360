/* Stand-in for the CaltenoSSDControl device library: no device is driven. The drive named by the
   environment variable DEVICE_DRIVE (a letter, such as E) plays the USB SSD as device number 0;
   unset, there is no device. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#define CDECL __cdecl
#else
#define EXPORT
#define CDECL
#endif

#define DEVICE_VID 0x1005

static char device_letter(void)
{
    const char *drive = getenv("DEVICE_DRIVE");
    if (drive == NULL || !isalpha((unsigned char)drive[0]))
        return 0;
    return (char)toupper((unsigned char)drive[0]);
}

/* Answers true for device number 0 with the device's vid, and writes its name into szMessage,
   a buffer of 256 characters. */
EXPORT int CDECL CaltenoUSBDevice(int devno, char *szMessage, int vid)
{
    char letter = device_letter();
    if (letter == 0 || devno != 0 || vid != DEVICE_VID)
        return 0;
    snprintf(szMessage, 256, "USB SSD stand-in (%c:)", letter);
    return 1;
}

/* The physical number of a drive: 0 for the device's drive, -1 for any other. */
EXPORT int CDECL CaltenoGetPhyno(char letter)
{
    char device = device_letter();
    if (device == 0 || toupper((unsigned char)letter) != device)
        return -1;
    return 0;
}
