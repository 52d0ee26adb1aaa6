/*
 * Stand-in for the Video for Windows capture driver (avicap32.dll) and the two User32 calls
 * that WebCam makes, for running the library under Mono where there is no webcam and no
 * Windows. It is not a driver: nothing is drawn into the host window. Each capture window
 * delivers computed 24-bit bottom-up frames to its frame callback: B = x, G = y (top line
 * y = 0), R = the window's frame count, each mod 256. IsWindow, which WebCam does not call,
 * lets the tests see that a capture window was destroyed.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <time.h>

#define WM_CAP_START 0x400
#define WM_CAP_SET_CALLBACK_FRAME (WM_CAP_START + 5)
#define WM_CAP_DRIVER_CONNECT (WM_CAP_START + 10)
#define WM_CAP_DRIVER_DISCONNECT (WM_CAP_START + 11)
#define WM_CAP_GET_VIDEOFORMAT (WM_CAP_START + 44)
#define WM_CAP_SET_VIDEOFORMAT (WM_CAP_START + 45)
#define WM_CAP_SET_PREVIEW (WM_CAP_START + 50)
#define WM_CAP_SET_PREVIEWRATE (WM_CAP_START + 52)
#define WM_CAP_SET_SCALE (WM_CAP_START + 53)
#define WM_CAP_GRAB_FRAME (WM_CAP_START + 60)

/* VIDEOHDR as API32 declares it: ten 32-bit fields, lpData included. */
typedef struct {
    uint32_t lpData, dwBufferLength, dwBytesUsed, dwTimeCaptured, dwUser, dwFlags, dwReserved[4];
} VIDEOHDR;

typedef struct {
    int32_t biSize, biWidth, biHeight;
    int16_t biPlanes, biBitCount;
    int32_t biCompression, biSizeImage, biXPelsPerMeter, biYPelsPerMeter, biClrUsed, biClrImportant;
} BITMAPINFOHEADER;

typedef void (*FrameCallback)(void *hwnd, VIDEOHDR *hdr);

typedef struct CapWindow {
    struct CapWindow *next;
    pthread_mutex_t lock;
    pthread_cond_t wake;
    pthread_t thread;
    int connected, previewing, width, height, rate, winWidth, winHeight;
    uint32_t count;
    FrameCallback callback;
    uint8_t *buffer;
    size_t capacity;
} CapWindow;

/* Every capture window not yet destroyed. */
static CapWindow *windows;
static pthread_mutex_t windowsLock = PTHREAD_MUTEX_INITIALIZER;

/* A DIB row holds three bytes a pixel, padded to four bytes. */
static int rowBytes(int width)
{
    return (width * 3 + 3) & ~3;
}

/* lpData is 32 bits wide, so the frame buffer must lie below 2 GiB. */
static uint8_t *lowAlloc(size_t size)
{
    for (uintptr_t hint = 0x10000000; hint + size < 0x80000000u; hint += 0x1000000) {
        void *p = mmap((void *)hint, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
        if (p == MAP_FAILED) continue;
        if ((uintptr_t)p + size < 0x80000000u) return p;
        munmap(p, size);
    }
    return NULL;
}

/* Renders the next frame and hands it to the callback; the caller holds the lock. */
static void deliverFrame(CapWindow *w)
{
    int stride = rowBytes(w->width);
    size_t size = (size_t)stride * w->height;
    if (!w->callback) return;
    if (size > w->capacity) {
        if (w->buffer) munmap(w->buffer, w->capacity);
        w->buffer = lowAlloc(size);
        w->capacity = w->buffer ? size : 0;
        if (!w->buffer) return;
    }
    for (int row = 0; row < w->height; row++) {
        uint8_t *p = w->buffer + (size_t)row * stride;
        int y = w->height - 1 - row;
        for (int x = 0; x < w->width; x++) {
            *p++ = (uint8_t)x;
            *p++ = (uint8_t)y;
            *p++ = (uint8_t)w->count;
        }
    }
    VIDEOHDR hdr = {0};
    hdr.lpData = (uint32_t)(uintptr_t)w->buffer;
    hdr.dwBufferLength = (uint32_t)w->capacity;
    hdr.dwBytesUsed = (uint32_t)size;
    w->count++;
    w->callback(w, &hdr);
}

static void *previewLoop(void *arg)
{
    CapWindow *w = arg;
    pthread_mutex_lock(&w->lock);
    while (w->previewing) {
        deliverFrame(w);
        struct timespec until;
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_nsec += (long)w->rate * 1000000;
        until.tv_sec += until.tv_nsec / 1000000000;
        until.tv_nsec %= 1000000000;
        while (w->previewing && pthread_cond_timedwait(&w->wake, &w->lock, &until) == 0) {}
    }
    pthread_mutex_unlock(&w->lock);
    return NULL;
}

/* Ends a preview and waits for its thread; the caller does not hold the lock. */
static void stopPreview(CapWindow *w)
{
    pthread_mutex_lock(&w->lock);
    int running = w->previewing;
    w->previewing = 0;
    pthread_cond_signal(&w->wake);
    pthread_mutex_unlock(&w->lock);
    if (running) pthread_join(w->thread, NULL);
}

int capGetDriverDescriptionA(int16_t wDriver, char *lpszName, int32_t cbName, char *lpszVer, int32_t cbVer)
{
    if (wDriver != 0) return 0;
    strncpy(lpszName, "Capture driver stand-in", cbName - 1);
    lpszName[cbName - 1] = 0;
    strncpy(lpszVer, "1.0", cbVer - 1);
    lpszVer[cbVer - 1] = 0;
    return 1;
}

void *capCreateCaptureWindowA(const char *lpszWindowName, int32_t dwStyle, int32_t x, int32_t y,
                              int32_t nWidth, int32_t nHeight, void *hWndParent, int32_t nID)
{
    CapWindow *w = calloc(1, sizeof(CapWindow));
    pthread_mutex_init(&w->lock, NULL);
    pthread_cond_init(&w->wake, NULL);
    w->width = 640;
    w->height = 480;
    w->rate = 66;
    w->winWidth = nWidth;
    w->winHeight = nHeight;
    pthread_mutex_lock(&windowsLock);
    w->next = windows;
    windows = w;
    pthread_mutex_unlock(&windowsLock);
    return w;
}

/* The link that points at the window, or the list's end when it is not live; the caller holds
 * windowsLock. */
static CapWindow **findWindow(void *hWnd)
{
    CapWindow **p = &windows;
    while (*p && *p != hWnd) p = &(*p)->next;
    return p;
}

int IsWindow(void *hWnd)
{
    pthread_mutex_lock(&windowsLock);
    int found = *findWindow(hWnd) != NULL;
    pthread_mutex_unlock(&windowsLock);
    return found;
}

/* Unlinks the window, ends its preview and frees it with its frame buffer. */
int DestroyWindow(void *hWnd)
{
    CapWindow *w = hWnd;
    pthread_mutex_lock(&windowsLock);
    CapWindow **p = findWindow(w);
    int found = *p != NULL;
    if (found) *p = w->next;
    pthread_mutex_unlock(&windowsLock);
    if (!found) return 0;
    stopPreview(w);
    if (w->buffer) munmap(w->buffer, w->capacity);
    pthread_mutex_destroy(&w->lock);
    pthread_cond_destroy(&w->wake);
    free(w);
    return 1;
}

/* wParam arrives as 16, 32 or 64 bits depending on the overload; only its low 16 bits are
 * read, except for the format messages, which do not use it. */
int SendMessage(void *hWnd, int32_t wMsg, uint64_t wParam, void *lParam)
{
    CapWindow *w = hWnd;
    int flag = (uint16_t)wParam != 0;
    int ok = 1;
    if (!w) return 0;
    if (wMsg == WM_CAP_DRIVER_DISCONNECT || (wMsg == WM_CAP_SET_PREVIEW && !flag)) stopPreview(w);
    pthread_mutex_lock(&w->lock);
    switch (wMsg) {
    case WM_CAP_DRIVER_CONNECT:
        w->connected = 1;
        break;
    case WM_CAP_DRIVER_DISCONNECT:
        ok = w->connected;
        w->connected = 0;
        break;
    case WM_CAP_SET_CALLBACK_FRAME:
        w->callback = (FrameCallback)lParam;
        break;
    case WM_CAP_GET_VIDEOFORMAT: {
        BITMAPINFOHEADER *h = lParam;
        memset(h, 0, sizeof(*h));
        h->biSize = sizeof(*h);
        h->biWidth = w->width;
        h->biHeight = w->height;
        h->biPlanes = 1;
        h->biBitCount = 24;
        h->biSizeImage = rowBytes(w->width) * w->height;
        break;
    }
    case WM_CAP_SET_VIDEOFORMAT: {
        BITMAPINFOHEADER *h = lParam;
        ok = w->connected && h->biWidth > 0 && h->biHeight > 0;
        if (ok) {
            w->width = h->biWidth;
            w->height = h->biHeight;
        }
        break;
    }
    case WM_CAP_SET_PREVIEWRATE:
        w->rate = (uint16_t)wParam;
        break;
    case WM_CAP_SET_SCALE:
        break;
    case WM_CAP_SET_PREVIEW:
        ok = w->connected;
        if (ok && flag && !w->previewing) {
            w->previewing = 1;
            pthread_create(&w->thread, NULL, previewLoop, w);
        }
        break;
    case WM_CAP_GRAB_FRAME:
        ok = w->connected;
        if (ok) deliverFrame(w);
        break;
    default:
        ok = 0;
    }
    pthread_mutex_unlock(&w->lock);
    return ok;
}

int32_t SetWindowPos(void *hWnd, int32_t hWndInsertAfter, int32_t x, int32_t y, int32_t cx, int32_t cy, int32_t wFlags)
{
    CapWindow *w = hWnd;
    if (!w) return 0;
    w->winWidth = cx;
    w->winHeight = cy;
    return 1;
}
