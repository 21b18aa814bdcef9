/*
 * Stand-in for the three Win32 calls of Basecamp.TakeScreenshot on Linux, where Mono maps gdi32 to
 * libgdiplus (which lacks CreateDCA). The "device context" is an open X display:
 * CreateDCA opens it, GetDeviceCaps answers DESKTOPHORZRES and DESKTOPVERTRES with its width and
 * height, and DeleteDC closes it. src/Valvanix.BasecampBugReporter.dll.config maps gdi32.dll here;
 * the library's build compiles it with gcc against Xlib (libx11-dev).
 */
#include <stddef.h>
#include <X11/Xlib.h>

#define DESKTOPVERTRES 117
#define DESKTOPHORZRES 118

void *CreateDCA(const char *driver, const char *device, const char *output, const void *initData)
{
    return XOpenDisplay(NULL);
}

int GetDeviceCaps(void *hdc, int index)
{
    Display *display = hdc;
    if (display == NULL)
        return 0;
    switch (index)
    {
    case DESKTOPHORZRES:
        return DisplayWidth(display, DefaultScreen(display));
    case DESKTOPVERTRES:
        return DisplayHeight(display, DefaultScreen(display));
    }
    return 0;
}

int DeleteDC(void *hdc)
{
    if (hdc == NULL)
        return 0;
    XCloseDisplay(hdc);
    return 1;
}
