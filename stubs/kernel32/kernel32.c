/* Stand-in for the Windows named-pipe calls of kernel32 that InstallerService makes, for Mono on
 * Linux, which lacks them. A pipe \\.\pipe\NAME is served as the Unix-domain socket NAME in the
 * temp folder, one client at a time, with the Windows behaviour InstallerService relies on:
 * ConnectNamedPipe waits for a client, ReadFile fails once the client has gone, and
 * ConnectNamedPipe on a pipe whose client has gone fails until DisconnectNamedPipe. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#define ERROR_BROKEN_PIPE 109
#define ERROR_NO_DATA 232
#define ERROR_PIPE_NOT_CONNECTED 233

typedef struct {
    int listener;
    int client;
} named_pipe;

static __thread unsigned int last_error;

void *CreateNamedPipe(const char *name, unsigned int open_mode, unsigned int pipe_mode,
                      unsigned int max_instances, unsigned int out_size, unsigned int in_size,
                      unsigned int timeout, void *security)
{
    const char *base = strrchr(name, '\\');
    const char *tmp = getenv("TMPDIR");
    struct sockaddr_un address = { .sun_family = AF_UNIX };
    named_pipe *pipe;
    int fd;

    snprintf(address.sun_path, sizeof address.sun_path, "%s/%s",
             tmp && *tmp ? tmp : "/tmp", base ? base + 1 : name);
    unlink(address.sun_path);
    fd = socket(AF_UNIX, SOCK_STREAM, 0);
    if (fd < 0 || bind(fd, (struct sockaddr *)&address, sizeof address) < 0 || listen(fd, 1) < 0) {
        last_error = ERROR_PIPE_NOT_CONNECTED;
        return NULL;
    }
    pipe = malloc(sizeof *pipe);
    pipe->listener = fd;
    pipe->client = -1;
    return pipe;
}

int ConnectNamedPipe(named_pipe *pipe, void *overlapped)
{
    if (pipe->client >= 0) {
        last_error = ERROR_NO_DATA;
        return 0;
    }
    pipe->client = accept(pipe->listener, NULL, NULL);
    if (pipe->client < 0) {
        last_error = ERROR_PIPE_NOT_CONNECTED;
        return 0;
    }
    return 1;
}

int ReadFile(named_pipe *pipe, unsigned char *buffer, unsigned int size, unsigned int *read,
             void *overlapped)
{
    ssize_t count = pipe->client < 0 ? -1 : recv(pipe->client, buffer, size, 0);
    *read = count > 0 ? (unsigned int)count : 0;
    if (count <= 0) {
        last_error = ERROR_BROKEN_PIPE;
        return 0;
    }
    return 1;
}

int WriteFile(named_pipe *pipe, const unsigned char *buffer, unsigned int size,
              unsigned int *written, void *overlapped)
{
    ssize_t count = pipe->client < 0 ? -1 : send(pipe->client, buffer, size, MSG_NOSIGNAL);
    *written = count > 0 ? (unsigned int)count : 0;
    if (count < 0) {
        last_error = ERROR_NO_DATA;
        return 0;
    }
    return 1;
}

int FlushFileBuffers(named_pipe *pipe)
{
    return 1;
}

int DisconnectNamedPipe(named_pipe *pipe)
{
    if (pipe->client >= 0)
        close(pipe->client);
    pipe->client = -1;
    return 1;
}

unsigned int GetLastError(void)
{
    return last_error;
}
