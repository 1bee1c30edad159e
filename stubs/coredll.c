/*
 * Stand-in for the handheld's operating system: the coredll and iphlpapi calls that myIP makes,
 * done for real with Linux raw sockets, processes and Xlib. Built by src/myIP.csproj into
 * libcoredll.so beside myIP.exe and mapped by the dllmap entries in src/app.config.
 * Strings arrive as Mono passes them (UTF-8).
 */
#include <errno.h>
#include <poll.h>
#include <pthread.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <wordexp.h>
#include <sys/socket.h>
#include <sys/wait.h>
#include <netinet/in.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define LMEM_ZEROINIT 0x0040
#define IP_DEST_NET_UNREACHABLE 11002
#define IP_DEST_HOST_UNREACHABLE 11003
#define IP_REQ_TIMED_OUT 11010
#define IP_GENERAL_FAILURE 11050
#define SW_MINIMIZE 6
#define CSIDL_STARTUP 0x0007

extern char **environ;
static __thread int last_error;

int GetLastError(void)
{
	return last_error;
}

void *LocalAlloc(int flags, int size)
{
	return (flags & LMEM_ZEROINIT) ? calloc(1, size) : malloc(size);
}

void *LocalFree(void *mem)
{
	free(mem);
	return NULL;
}

/* ICMP: the handle is a raw socket (needs root) */

void *IcmpCreateFile(void)
{
	return (void *)(intptr_t)socket(AF_INET, SOCK_RAW, IPPROTO_ICMP);
}

int IcmpCloseHandle(void *handle)
{
	return close((int)(intptr_t)handle) == 0;
}

static long now_ms(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec * 1000L + t.tv_nsec / 1000000;
}

static unsigned short checksum(const unsigned char *p, int len)
{
	unsigned long sum = 0;
	for (; len > 1; p += 2, len -= 2)
		sum += p[0] | p[1] << 8;
	if (len)
		sum += p[0];
	while (sum >> 16)
		sum = (sum & 0xffff) + (sum >> 16);
	return ~sum;
}

/* Sends one echo request to dest (network byte order) and waits up to timeout ms for its reply.
 * The reply buffer gets the platform's ICMP_ECHO_REPLY fields: address, status, round-trip time,
 * data size, and the reply's TTL after the data pointer, which is left as the caller set it. */
unsigned int IcmpSendEcho(void *handle, uint32_t dest, const unsigned char *data, short size,
	void *options, unsigned char *reply, int reply_size, int timeout)
{
	static unsigned short sequence;
	int fd = (int)(intptr_t)handle;
	unsigned short id = getpid() & 0xffff, seq = ++sequence, sum;
	unsigned char out[8 + 65536], in[65536];
	struct sockaddr_in to = { 0 }, from;
	long start = now_ms(), left;

	to.sin_family = AF_INET;
	to.sin_addr.s_addr = dest;
	memset(out, 0, 8);
	out[0] = 8; /* echo request */
	out[4] = id >> 8; out[5] = id; out[6] = seq >> 8; out[7] = seq;
	memcpy(out + 8, data, size);
	sum = checksum(out, 8 + size);
	out[2] = sum; out[3] = sum >> 8;
	if (sendto(fd, out, 8 + size, 0, (struct sockaddr *)&to, sizeof to) < 0) {
		last_error = errno == ENETUNREACH ? IP_DEST_NET_UNREACHABLE
			: errno == EHOSTUNREACH ? IP_DEST_HOST_UNREACHABLE : IP_GENERAL_FAILURE;
		return 0;
	}

	while ((left = start + timeout - now_ms()) > 0) {
		struct pollfd p = { fd, POLLIN, 0 };
		socklen_t from_len = sizeof from;
		ssize_t n;
		unsigned char *icmp;
		uint32_t rtt;
		unsigned short length;

		if (poll(&p, 1, left) <= 0)
			continue;
		n = recvfrom(fd, in, sizeof in, 0, (struct sockaddr *)&from, &from_len);
		icmp = in + (in[0] & 0x0f) * 4;
		if (n < icmp - in + 8 || icmp[0] != 0 || from.sin_addr.s_addr != dest
			|| (icmp[4] << 8 | icmp[5]) != id || (icmp[6] << 8 | icmp[7]) != seq)
			continue;
		rtt = now_ms() - start;
		length = n - (icmp - in) - 8;
		memcpy(reply, &from.sin_addr.s_addr, 4);
		memset(reply + 4, 0, 4);
		memcpy(reply + 8, &rtt, 4);
		memcpy(reply + 12, &length, 2);
		reply[16 + sizeof(void *)] = in[8];
		return 1;
	}
	last_error = IP_REQ_TIMED_OUT;
	return 0;
}

/* Windows: top-level X windows, each call on a connection of its own */

static int ignore_error(Display *display, XErrorEvent *error)
{
	return 0;
}

static Window find(Display *display, Window window, const char *title)
{
	Window root, parent, *children, found = 0;
	unsigned int count, i;
	char *name = NULL;

	if (XFetchName(display, window, &name) && name) {
		found = strcmp(name, title) == 0 ? window : 0;
		XFree(name);
		if (found)
			return found;
	}
	if (!XQueryTree(display, window, &root, &parent, &children, &count))
		return 0;
	for (i = 0; i < count && !found; i++)
		found = find(display, children[i], title);
	if (children)
		XFree(children);
	return found;
}

void *FindWindow(const char *class_name, const char *title)
{
	Display *display = XOpenDisplay(NULL);
	XErrorHandler old;
	Window found;

	if (!display)
		return NULL;
	old = XSetErrorHandler(ignore_error);
	found = find(display, DefaultRootWindow(display), title);
	XSync(display, False);
	XSetErrorHandler(old);
	XCloseDisplay(display);
	return (void *)found;
}

/* Iconifies the window once it is shown (waiting up to 10 s), and again whenever it comes back
 * in the next 2 s: the program activates its window right after showing it, which undoes an
 * iconify that came first. */
static void *iconify(void *handle)
{
	Window window = (Window)handle;
	Display *display = XOpenDisplay(NULL);
	XWindowAttributes attributes;
	int tries, first = -1;

	if (!display)
		return NULL;
	for (tries = 0; tries < 500 && (first < 0 || tries - first < 100); tries++) {
		if (!XGetWindowAttributes(display, window, &attributes))
			break;
		if (attributes.map_state == IsViewable) {
			XIconifyWindow(display, window, DefaultScreen(display));
			XSync(display, False);
			if (first < 0)
				first = tries;
		}
		usleep(20000);
	}
	XCloseDisplay(display);
	return NULL;
}

int ShowWindow(void *handle, int command)
{
	pthread_t thread;

	if (command != SW_MINIMIZE || !handle)
		return 0;
	return pthread_create(&thread, NULL, iconify, handle) == 0 && pthread_detach(thread) == 0;
}

int SetForegroundWindow(void *handle)
{
	Window window = (Window)handle;
	Display *display;
	XErrorHandler old;
	XEvent event = { 0 };

	if (!window || !(display = XOpenDisplay(NULL)))
		return 0;
	old = XSetErrorHandler(ignore_error);
	XMapRaised(display, window);
	event.xclient.type = ClientMessage;
	event.xclient.window = window;
	event.xclient.message_type = XInternAtom(display, "_NET_ACTIVE_WINDOW", False);
	event.xclient.format = 32;
	event.xclient.data.l[0] = 2; /* asked for by the user */
	event.xclient.data.l[1] = CurrentTime;
	XSendEvent(display, DefaultRootWindow(display), False,
		SubstructureRedirectMask | SubstructureNotifyMask, &event);
	XSync(display, False);
	XSetInputFocus(display, window, RevertToParent, CurrentTime);
	XSync(display, False);
	XSetErrorHandler(old);
	XCloseDisplay(display);
	return 1;
}

/* The startup folder: $MYIP_STARTUP, else $HOME/.myIP/Startup */
int SHGetSpecialFolderPath(int owner, char *path, unsigned int folder, int create)
{
	const char *startup = getenv("MYIP_STARTUP");

	if (folder != CSIDL_STARTUP)
		return 0;
	if (startup)
		snprintf(path, 260, "%s", startup);
	else
		snprintf(path, 260, "%s/.myIP/Startup", getenv("HOME"));
	return 1;
}

/* Processes: a handle is the process id */

typedef struct {
	intptr_t hProcess, hThread;
	int ProcessId, ThreadId;
} PROCESS_INFORMATION;

int CreateProcess(const char *image, const char *command_line, void *process_attributes,
	void *thread_attributes, int inherit_handles, int creation_flags, void *environment,
	void *current_dir, void *startup_info, PROCESS_INFORMATION *info)
{
	wordexp_t words = { 0 };
	pid_t pid;
	int failed;

	words.we_offs = 1;
	if (wordexp(command_line ? command_line : "", &words, WRDE_DOOFFS | WRDE_NOCMD))
		return 0;
	words.we_wordv[0] = (char *)image;
	failed = posix_spawnp(&pid, image, NULL, NULL, words.we_wordv, environ);
	words.we_wordv[0] = NULL;
	wordfree(&words);
	if (failed)
		return 0;
	info->hProcess = info->hThread = pid;
	info->ProcessId = info->ThreadId = pid;
	return 1;
}

int WaitForSingleObject(void *handle, int milliseconds)
{
	int status, result;

	while ((result = waitpid((pid_t)(intptr_t)handle, &status, 0)) < 0 && errno == EINTR)
		;
	return result < 0 ? -1 : 0; /* WAIT_FAILED : WAIT_OBJECT_0 */
}
