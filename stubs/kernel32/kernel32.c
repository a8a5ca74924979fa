/* Stand-in for the Windows named-pipe calls of kernel32 that InstallerService makes, for Mono on
 * Linux, which lacks them. A pipe \\.\pipe\NAME is served as the Unix-domain socket NAME in the
 * temp folder, one client at a time, with the Windows behaviour InstallerService relies on:
 * ConnectNamedPipe waits for a client, ReadFile fails once the client has gone, and
 * ConnectNamedPipe on a pipe whose client has gone fails until DisconnectNamedPipe. A pipe name
 * that is in use, also by another process, fails CreateNamedPipe with INVALID_HANDLE_VALUE until
 * CloseHandle. Errors are also left in errno, where Mono's Marshal.GetLastWin32Error reads them. */
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((void *)-1)
#define ERROR_INVALID_HANDLE 6
#define ERROR_BROKEN_PIPE 109
#define ERROR_PIPE_BUSY 231
#define ERROR_NO_DATA 232
#define ERROR_PIPE_NOT_CONNECTED 233

typedef struct {
    int listener;
    int client;
    int lock;
    struct sockaddr_un address;
} named_pipe;

static __thread unsigned int last_error;

static int fail(unsigned int code)
{
    errno = last_error = code;
    return 0;
}

void *CreateNamedPipe(const char *name, unsigned int open_mode, unsigned int pipe_mode,
                      unsigned int max_instances, unsigned int out_size, unsigned int in_size,
                      unsigned int timeout, void *security)
{
    const char *base = strrchr(name, '\\');
    const char *tmp = getenv("TMPDIR");
    struct sockaddr_un address = { .sun_family = AF_UNIX };
    char lock_path[sizeof address.sun_path + 5];
    named_pipe *pipe;
    int fd, lock;

    snprintf(address.sun_path, sizeof address.sun_path, "%s/%s",
             tmp && *tmp ? tmp : "/tmp", base ? base + 1 : name);
    snprintf(lock_path, sizeof lock_path, "%s.lock", address.sun_path);
    lock = open(lock_path, O_CREAT | O_RDWR, 0600);
    if (lock < 0 || flock(lock, LOCK_EX | LOCK_NB) < 0) {
        if (lock >= 0)
            close(lock);
        fail(ERROR_PIPE_BUSY);
        return INVALID_HANDLE_VALUE;
    }
    unlink(address.sun_path);
    fd = socket(AF_UNIX, SOCK_STREAM, 0);
    if (fd < 0 || bind(fd, (struct sockaddr *)&address, sizeof address) < 0 || listen(fd, 1) < 0) {
        close(lock);
        fail(ERROR_PIPE_NOT_CONNECTED);
        return INVALID_HANDLE_VALUE;
    }
    pipe = malloc(sizeof *pipe);
    pipe->listener = fd;
    pipe->client = -1;
    pipe->lock = lock;
    pipe->address = address;
    return pipe;
}

int ConnectNamedPipe(named_pipe *pipe, void *overlapped)
{
    if (pipe == INVALID_HANDLE_VALUE)
        return fail(ERROR_INVALID_HANDLE);
    if (pipe->client >= 0)
        return fail(ERROR_NO_DATA);
    pipe->client = accept(pipe->listener, NULL, NULL);
    if (pipe->client < 0)
        return fail(ERROR_PIPE_NOT_CONNECTED);
    return 1;
}

int ReadFile(named_pipe *pipe, unsigned char *buffer, unsigned int size, unsigned int *read,
             void *overlapped)
{
    ssize_t count = pipe->client < 0 ? -1 : recv(pipe->client, buffer, size, 0);
    *read = count > 0 ? (unsigned int)count : 0;
    if (count <= 0)
        return fail(ERROR_BROKEN_PIPE);
    return 1;
}

int WriteFile(named_pipe *pipe, const unsigned char *buffer, unsigned int size,
              unsigned int *written, void *overlapped)
{
    ssize_t count = pipe->client < 0 ? -1 : send(pipe->client, buffer, size, MSG_NOSIGNAL);
    *written = count > 0 ? (unsigned int)count : 0;
    if (count < 0)
        return fail(ERROR_NO_DATA);
    return 1;
}

int FlushFileBuffers(named_pipe *pipe)
{
    return 1;
}

int DisconnectNamedPipe(named_pipe *pipe)
{
    if (pipe == INVALID_HANDLE_VALUE)
        return fail(ERROR_INVALID_HANDLE);
    if (pipe->client >= 0)
        close(pipe->client);
    pipe->client = -1;
    return 1;
}

int CloseHandle(named_pipe *pipe)
{
    DisconnectNamedPipe(pipe);
    close(pipe->listener);
    unlink(pipe->address.sun_path);
    close(pipe->lock);
    free(pipe);
    return 1;
}

unsigned int GetLastError(void)
{
    return last_error;
}
