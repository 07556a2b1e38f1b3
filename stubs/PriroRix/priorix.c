/*
 * Stand-in for PriroRix.dll, the native TLVisa library that 042 Thorlabs.PriroRix.Interop imports.
 * It is one USB device in DFU mode (DFU 1.1), reached through the TL_vi* calls the DFU path of 012
 * makes: resource manager, resource search by pattern, open/close, attribute reads, USB control
 * transfers (descriptors, Thorlabs info descriptor 0xA5, DFU requests) and status descriptions.
 * Downloaded bytes are kept in memory for the life of the process, so an UPLOAD returns them.
 *
 * Identity from the environment:
 *   PRIORIX_VID (default 0x1313), PRIORIX_PID (default 0x80FE), PRIORIX_SERIAL (default DFU000001),
 *   PRIORIX_VERSION (bcdDevice, default 0x0100).
 *
 * Build: cc -shared -fPIC -o <out>/libPriroRix.so stubs/PriroRix/priorix.c
 */
#include <ctype.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define VI_SUCCESS 0
#define VI_WARN_NULL_OBJECT 0x3FFF0082
#define VI_ERROR_INV_OBJECT ((int)0xBFFF000E)
#define VI_ERROR_RSRC_NFOUND ((int)0xBFFF0011)
#define VI_ERROR_NSUP_ATTR ((int)0xBFFF001D)
#define VI_ERROR_INV_PARAMETER ((int)0xBFFF0078)
#define VI_ERROR_ALLOC ((int)0xBFFF003C)
#define VI_ERROR_STALL ((int)0xBFFF0200) /* control pipe stalled, as 012 DFU_Device maps it */

/* Attribute numbers as 042 ViAttribute holds them. */
#define ATTR_RSRC_NAME 0xBFFF0002u
#define ATTR_TMO_VALUE 0x3FFF001Au
#define ATTR_MANF_NAME 0xBFFF0072u
#define ATTR_MODEL_NAME 0xBFFF0077u
#define ATTR_MANF_ID 0x3FFF00D9u
#define ATTR_MODEL_CODE 0x3FFF00DFu
#define ATTR_USB_SERIAL_NUM 0xBFFF01A0u
#define ATTR_USB_INTFC_NUM 0x3FFF01A1u
#define ATTR_USB_CLASS 0x3FFF01A5u
#define ATTR_USB_SUBCLASS 0x3FFF01A6u
#define ATTR_USB_PROTOCOL 0x3FFF01A7u

/* DFU 1.1 states, status codes and requests. */
enum { APP_IDLE, APP_DETACH, DFU_IDLE, DFU_DNLOAD_SYNC, DFU_DNBUSY, DFU_DNLOAD_IDLE, DFU_MANIFEST_SYNC,
       DFU_MANIFEST, DFU_MANIFEST_WAIT_RESET, DFU_UPLOAD_IDLE, DFU_ERROR };
enum { ST_OK = 0x00, ST_ERR_STALLEDPKT = 0x0F };
enum { DFU_DETACH, DFU_DNLOAD, DFU_UPLOAD, DFU_GETSTATUS, DFU_CLRSTATUS, DFU_GETSTATE, DFU_ABORT };

#define TRANSFER_SIZE 1024
#define POLL_TIMEOUT_MS 5
#define DFU_ATTRIBUTES 0x07 /* manifestation tolerant, can upload, can download */
#define MAX_HANDLES 64

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int initialised;
static uint16_t vid, pid, version;
static char serial[64], rsrc_name[128];
static const char manufacturer[] = "Thorlabs";
static const char model[] = "DFU stand-in";

static int state = DFU_IDLE, status = ST_OK, interface_enabled = 1;
static uint8_t *image;
static size_t image_len, image_cap, upload_pos;

/* Handles: 0 free, 1 resource manager, 2 session, 3 find list (with count of descriptors left). */
static int handle_kind[MAX_HANDLES];
static unsigned int handle_timeout[MAX_HANDLES];

static unsigned long env_number(const char *name, unsigned long fallback)
{
    const char *v = getenv(name);
    return (v && *v) ? strtoul(v, NULL, 0) : fallback;
}

static void init_identity(void)
{
    const char *s;
    if (initialised)
        return;
    vid = (uint16_t)env_number("PRIORIX_VID", 0x1313);
    pid = (uint16_t)env_number("PRIORIX_PID", 0x80FE);
    version = (uint16_t)env_number("PRIORIX_VERSION", 0x0100);
    s = getenv("PRIORIX_SERIAL");
    snprintf(serial, sizeof serial, "%s", (s && *s) ? s : "DFU000001");
    snprintf(rsrc_name, sizeof rsrc_name, "USB0::0x%04X::0x%04X::%s::RAW", vid, pid, serial);
    initialised = 1;
}

static uintptr_t new_handle(int kind)
{
    for (int i = 1; i < MAX_HANDLES; i++)
        if (handle_kind[i] == 0) {
            handle_kind[i] = kind;
            return (uintptr_t)i;
        }
    return 0;
}

static int kind_of(uintptr_t vi)
{
    return (vi > 0 && vi < MAX_HANDLES) ? handle_kind[vi] : 0;
}

/* VISA resource regular expression: '?' any one character, '*' any number of the character
 * before it; compared without regard to case. */
static int glob_match(const char *p, const char *s)
{
    if (*p == '\0')
        return *s == '\0';
    if (p[1] == '*') {
        do {
            if (glob_match(p + 2, s))
                return 1;
        } while (*s && (*p == '?' || toupper((unsigned char)*p) == toupper((unsigned char)*s)) && s++);
        return 0;
    }
    if (*s && (*p == '?' || toupper((unsigned char)*p) == toupper((unsigned char)*s)))
        return glob_match(p + 1, s + 1);
    return 0;
}

static int attribute_by_name(const char *name, size_t len, long *value)
{
    static const struct { const char *name; int which; } names[] = {
        { "VI_ATTR_MANF_ID", 0 }, { "VI_ATTR_MODEL_CODE", 1 }, { "VI_ATTR_USB_CLASS", 2 },
        { "VI_ATTR_USB_SUBCLASS", 3 }, { "VI_ATTR_USB_PROTOCOL", 4 }, { "VI_ATTR_USB_INTFC_NUM", 5 } };
    const long values[] = { vid, pid, 0xFE, 0x01, 0x02, 0 };
    for (size_t i = 0; i < sizeof names / sizeof names[0]; i++)
        if (strlen(names[i].name) == len && strncmp(names[i].name, name, len) == 0) {
            *value = values[names[i].which];
            return 1;
        }
    return 0;
}

/* One comparison "NAME==value" or "NAME!=value"; an unknown attribute never matches. */
static int term_true(const char *t, const char *end)
{
    while (t < end && isspace((unsigned char)*t))
        t++;
    const char *op = t;
    while (op + 1 < end && !((op[0] == '=' || op[0] == '!') && op[1] == '='))
        op++;
    if (op + 1 >= end)
        return 0;
    const char *name_end = op;
    while (name_end > t && isspace((unsigned char)name_end[-1]))
        name_end--;
    long actual, wanted = strtol(op + 2, NULL, 0);
    if (!attribute_by_name(t, (size_t)(name_end - t), &actual))
        return 0;
    return (op[0] == '=') ? actual == wanted : actual != wanted;
}

/* Attribute expression of "||" alternatives, each of "&&" terms. */
static int expression_true(const char *e, const char *end)
{
    const char *alt = e;
    while (alt < end) {
        const char *alt_end = strstr(alt, "||");
        if (!alt_end || alt_end > end)
            alt_end = end;
        int all = 1;
        for (const char *t = alt; t < alt_end && all;) {
            const char *t_end = strstr(t, "&&");
            if (!t_end || t_end > alt_end)
                t_end = alt_end;
            all = term_true(t, t_end);
            t = t_end + 2;
        }
        if (all)
            return 1;
        alt = alt_end + 2;
    }
    return 0;
}

static int device_matches(const char *expr)
{
    char pattern[256];
    const char *brace = strchr(expr, '{');
    size_t len = brace ? (size_t)(brace - expr) : strlen(expr);
    if (len >= sizeof pattern)
        return 0;
    memcpy(pattern, expr, len);
    pattern[len] = '\0';
    while (len > 0 && isspace((unsigned char)pattern[len - 1]))
        pattern[--len] = '\0';
    if (!glob_match(pattern, rsrc_name))
        return 0;
    if (!brace)
        return 1;
    const char *close = strrchr(brace, '}');
    return expression_true(brace + 1, close ? close : brace + strlen(brace));
}

int TL_viOpenDefaultRM(uintptr_t *vi)
{
    pthread_mutex_lock(&lock);
    init_identity();
    *vi = new_handle(1);
    pthread_mutex_unlock(&lock);
    return *vi ? VI_SUCCESS : VI_ERROR_ALLOC;
}

int TL_viFindRsrc(uintptr_t rm, const char *expr, uintptr_t *list, uint32_t *count, char *desc)
{
    int ret;
    pthread_mutex_lock(&lock);
    *list = 0;
    *count = 0;
    if (kind_of(rm) != 1 || expr == NULL) {
        ret = VI_ERROR_INV_OBJECT;
    } else if (!device_matches(expr)) {
        ret = VI_ERROR_RSRC_NFOUND;
    } else {
        *count = 1;
        *list = new_handle(3);
        if (desc)
            strcpy(desc, rsrc_name);
        ret = VI_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

int TL_viFindNext(uintptr_t list, char *desc)
{
    /* The one device is always handed out by TL_viFindRsrc. */
    if (desc)
        desc[0] = '\0';
    return kind_of(list) == 3 ? VI_ERROR_RSRC_NFOUND : VI_ERROR_INV_OBJECT;
}

int TL_viOpen(uintptr_t rm, const char *name, uint32_t mode, uint32_t timeout, uintptr_t *vi)
{
    int ret;
    (void)mode;
    pthread_mutex_lock(&lock);
    *vi = 0;
    if (kind_of(rm) != 1) {
        ret = VI_ERROR_INV_OBJECT;
    } else if (name == NULL || strcasecmp(name, rsrc_name) != 0) {
        ret = VI_ERROR_RSRC_NFOUND;
    } else {
        *vi = new_handle(2);
        handle_timeout[*vi] = timeout;
        ret = *vi ? VI_SUCCESS : VI_ERROR_ALLOC;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

int TL_viClose(uintptr_t vi)
{
    int ret = VI_WARN_NULL_OBJECT;
    pthread_mutex_lock(&lock);
    if (kind_of(vi)) {
        handle_kind[vi] = 0;
        ret = VI_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

/* Numbers are written in the width the 012 callers read them with: class and subclass as one
 * byte, the others as 16 bits; strings into the caller's 256-character buffer. */
int TL_viGetAttribute(uintptr_t vi, uint32_t attr, void *value)
{
    const char *text = NULL;
    int ret = VI_SUCCESS;
    pthread_mutex_lock(&lock);
    if (kind_of(vi) != 2) {
        ret = VI_ERROR_INV_OBJECT;
    } else {
        switch (attr) {
        case ATTR_USB_CLASS: *(uint8_t *)value = 0xFE; break;
        case ATTR_USB_SUBCLASS: *(uint8_t *)value = 0x01; break;
        case ATTR_USB_PROTOCOL: *(int16_t *)value = 0x02; break;
        case ATTR_USB_INTFC_NUM: *(int16_t *)value = 0; break;
        case ATTR_MANF_ID: *(uint16_t *)value = vid; break;
        case ATTR_MODEL_CODE: *(uint16_t *)value = pid; break;
        case ATTR_TMO_VALUE: *(uint32_t *)value = handle_timeout[vi]; break;
        case ATTR_MANF_NAME: text = manufacturer; break;
        case ATTR_MODEL_NAME: text = model; break;
        case ATTR_USB_SERIAL_NUM: text = serial; break;
        case ATTR_RSRC_NAME: text = rsrc_name; break;
        default: ret = VI_ERROR_NSUP_ATTR; break;
        }
        if (text)
            snprintf((char *)value, 256, "%s", text);
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

int TL_viStatusDesc(uintptr_t vi, int code, char *desc)
{
    const char *text;
    (void)vi;
    switch (code) {
    case VI_SUCCESS: text = "Operation completed successfully."; break;
    case VI_WARN_NULL_OBJECT: text = "The specified object reference is uninitialized."; break;
    case VI_ERROR_INV_OBJECT: text = "The given session or object reference is invalid."; break;
    case VI_ERROR_RSRC_NFOUND: text = "Insufficient location information or the requested device or resource is not present in the system."; break;
    case VI_ERROR_NSUP_ATTR: text = "The specified attribute is not defined or supported by the referenced resource."; break;
    case VI_ERROR_INV_PARAMETER: text = "The value of some parameter is invalid."; break;
    case VI_ERROR_ALLOC: text = "Insufficient system resources to perform necessary memory allocation."; break;
    case VI_ERROR_STALL: text = "The device stalled the USB control request."; break;
    default: text = "Unknown status code."; break;
    }
    snprintf(desc, 512, "%s", text);
    return VI_SUCCESS;
}

/* A request the device does not accept in its state: the pipe stalls and DFU enters dfuERROR. */
static int stall(void)
{
    state = DFU_ERROR;
    status = ST_ERR_STALLEDPKT;
    return VI_ERROR_STALL;
}

static size_t put_string_descriptor(uint8_t *d, const char *text)
{
    size_t n = strlen(text);
    if (n > 126)
        n = 126;
    d[0] = (uint8_t)(2 + 2 * n);
    d[1] = 0x03;
    for (size_t i = 0; i < n; i++) {
        d[2 + 2 * i] = (uint8_t)text[i];
        d[3 + 2 * i] = 0;
    }
    return d[0];
}

/* Standard GET_DESCRIPTOR: device, string, DFU functional (0x21), Thorlabs info (0xA5). */
static int get_descriptor(uint16_t wValue, uint8_t *d, size_t *len)
{
    uint8_t type = (uint8_t)(wValue >> 8), index = (uint8_t)wValue;
    switch (type) {
    case 0x01: {
        const uint8_t dev[18] = { 18, 0x01, 0x10, 0x01, 0x00, 0x00, 0x00, 64,
                                  (uint8_t)vid, (uint8_t)(vid >> 8), (uint8_t)pid, (uint8_t)(pid >> 8),
                                  (uint8_t)version, (uint8_t)(version >> 8), 1, 2, 3, 1 };
        memcpy(d, dev, sizeof dev);
        *len = sizeof dev;
        return VI_SUCCESS;
    }
    case 0x03:
        if (index == 0) {
            const uint8_t lang[4] = { 4, 0x03, 0x09, 0x04 };
            memcpy(d, lang, sizeof lang);
            *len = sizeof lang;
        } else if (index <= 3) {
            *len = put_string_descriptor(d, index == 1 ? manufacturer : index == 2 ? model : serial);
        } else {
            return VI_ERROR_STALL;
        }
        return VI_SUCCESS;
    case 0x21: {
        const uint8_t func[9] = { 9, 0x21, DFU_ATTRIBUTES, 0xFF, 0x00,
                                  (uint8_t)TRANSFER_SIZE, (uint8_t)(TRANSFER_SIZE >> 8), 0x10, 0x01 };
        memcpy(d, func, sizeof func);
        *len = sizeof func;
        return VI_SUCCESS;
    }
    case 0xA5: {
        /* Descriptor version 1.1, product ID, product ID in DFU mode, IS_DFU_LOADER | DFU_SWITCH_USB. */
        const uint8_t info[10] = { 10, 0xA5, 0x10, 0x01, (uint8_t)pid, (uint8_t)(pid >> 8),
                                   (uint8_t)pid, (uint8_t)(pid >> 8), 0x05, 0x00 };
        memcpy(d, info, sizeof info);
        *len = sizeof info;
        return VI_SUCCESS;
    }
    default:
        return VI_ERROR_STALL;
    }
}

int TL_viUsbControlIn(uintptr_t vi, int16_t bmRequestType, int16_t bRequest, uint16_t wValue, uint16_t wIndex,
                      uint16_t wLength, uint8_t *buf, uint16_t *retCnt)
{
    uint8_t d[512];
    size_t len = 0;
    int ret = VI_SUCCESS;
    uint8_t type = (uint8_t)bmRequestType;
    (void)wIndex;
    pthread_mutex_lock(&lock);
    *retCnt = 0;
    if (kind_of(vi) != 2) {
        ret = VI_ERROR_INV_OBJECT;
    } else if (type == 0x80 && bRequest == 0x06) {
        ret = get_descriptor(wValue, d, &len);
    } else if (type == 0xC0 && bRequest == 0x02) {
        d[0] = (uint8_t)interface_enabled;
        len = 1;
    } else if (type == 0xA1 && bRequest == DFU_GETSTATUS) {
        switch (state) {
        case DFU_DNLOAD_SYNC: state = DFU_DNLOAD_IDLE; break;   /* block written */
        case DFU_MANIFEST_SYNC: state = DFU_MANIFEST; break;    /* manifestation starts */
        case DFU_MANIFEST: state = DFU_IDLE; break;             /* tolerant: back to idle */
        }
        d[0] = (uint8_t)status;
        d[1] = POLL_TIMEOUT_MS & 0xFF;
        d[2] = (POLL_TIMEOUT_MS >> 8) & 0xFF;
        d[3] = (POLL_TIMEOUT_MS >> 16) & 0xFF;
        d[4] = (uint8_t)state;
        d[5] = 0;
        len = 6;
    } else if (type == 0xA1 && bRequest == DFU_GETSTATE) {
        d[0] = (uint8_t)state;
        len = 1;
    } else if (type == 0xA1 && bRequest == DFU_UPLOAD && wLength > 0
               && (state == DFU_IDLE || state == DFU_UPLOAD_IDLE)) {
        if (state == DFU_IDLE)
            upload_pos = 0;
        len = image_len - upload_pos < wLength ? image_len - upload_pos : wLength;
        if (len)
            memcpy(buf, image + upload_pos, len);
        upload_pos += len;
        /* A short block ends the upload. */
        state = (len < wLength) ? DFU_IDLE : DFU_UPLOAD_IDLE;
        *retCnt = (uint16_t)len;
        pthread_mutex_unlock(&lock);
        return VI_SUCCESS;
    } else {
        ret = stall();
    }
    if (ret == VI_SUCCESS) {
        if (len > wLength)
            len = wLength;
        if (len)
            memcpy(buf, d, len);
        *retCnt = (uint16_t)len;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

int TL_viUsbControlOut(uintptr_t vi, int16_t bmRequestType, int16_t bRequest, uint16_t wValue, uint16_t wIndex,
                       uint16_t wLength, const uint8_t *buf)
{
    int ret = VI_SUCCESS;
    uint8_t type = (uint8_t)bmRequestType;
    (void)wIndex;
    pthread_mutex_lock(&lock);
    if (kind_of(vi) != 2) {
        ret = VI_ERROR_INV_OBJECT;
    } else if (type == 0x40 && bRequest == 0x01) {
        interface_enabled = wValue != 0;
    } else if (type == 0x21 && bRequest == DFU_DNLOAD && wLength > 0
               && (state == DFU_IDLE || state == DFU_DNLOAD_IDLE)) {
        /* The first block from dfuIDLE starts a new image; the following ones are appended. */
        if (state == DFU_IDLE)
            image_len = 0;
        if (image_len + wLength > image_cap) {
            size_t cap = (image_len + wLength) * 2;
            uint8_t *grown = realloc(image, cap);
            if (!grown) {
                pthread_mutex_unlock(&lock);
                return VI_ERROR_ALLOC;
            }
            image = grown;
            image_cap = cap;
        }
        memcpy(image + image_len, buf, wLength);
        image_len += wLength;
        state = DFU_DNLOAD_SYNC;
    } else if (type == 0x21 && bRequest == DFU_DNLOAD && wLength == 0 && state == DFU_DNLOAD_IDLE) {
        state = DFU_MANIFEST_SYNC;
    } else if (type == 0x21 && bRequest == DFU_CLRSTATUS && (state == DFU_ERROR || state == DFU_IDLE)) {
        /* Taken in dfuIDLE too: 012 clears every DFU-mode device it finds before detaching it. */
        state = DFU_IDLE;
        status = ST_OK;
    } else if (type == 0x21 && bRequest == DFU_ABORT
               && (state == DFU_IDLE || state == DFU_DNLOAD_SYNC || state == DFU_DNLOAD_IDLE
                   || state == DFU_MANIFEST_SYNC || state == DFU_UPLOAD_IDLE)) {
        state = DFU_IDLE;
    } else {
        /* DETACH in DFU mode, and every request out of its state. */
        ret = stall();
    }
    pthread_mutex_unlock(&lock);
    return ret;
}
