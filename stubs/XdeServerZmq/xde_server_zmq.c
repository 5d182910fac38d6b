/* Stands in for the embedded physics server's native library (xde_server_zmq): xde_start_server_thread starts the
   physics server stand-in (run_server, found beside this library) on 127.0.0.1:port in the embedded server's realm
   "xsm_server", its output going to the log file given; xde_stop_server_thread ends it. The zmq context is a plain
   handle (no zmq here). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <limits.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <signal.h>
#include <errno.h>
#include <sys/prctl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

typedef struct
{
    pid_t pid;
    int started;
    char error[512];
} server_thread;

void *xde_create_zmq_context_t(void) { return calloc(1, sizeof(int)); }
void *xde_get_zmq_context_ptr(void *ctx) { return ctx; }
void xde_delete_zmq_context_t(void *ctx) { free(ctx); }

/* whether something accepts connections on 127.0.0.1:port */
static int listening(int port)
{
    int s = socket(AF_INET, SOCK_STREAM, 0);
    struct sockaddr_in a;
    memset(&a, 0, sizeof a);
    a.sin_family = AF_INET;
    a.sin_port = htons((unsigned short)port);
    a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    int ok = s >= 0 && connect(s, (struct sockaddr *)&a, sizeof a) == 0;
    if (s >= 0)
        close(s);
    return ok;
}

static int running(server_thread *t)
{
    int status;
    return t->pid > 0 && waitpid(t->pid, &status, WNOHANG) == 0;
}

void *xde_start_server_thread(int port, const char *path, const char *totp, const char *log)
{
    server_thread *t = calloc(1, sizeof *t);
    (void)path; /* the server's plugins are its own */
    Dl_info info;
    char exe[PATH_MAX];
    if (!dladdr((void *)xde_start_server_thread, &info) || !info.dli_fname)
    {
        snprintf(t->error, sizeof t->error, "cannot locate the server library");
        return t;
    }
    snprintf(exe, sizeof exe, "%s", info.dli_fname);
    char *slash = strrchr(exe, '/');
    snprintf(slash ? slash + 1 : exe, sizeof exe - (slash ? (size_t)(slash + 1 - exe) : 0), "run_server");

    char portText[16];
    snprintf(portText, sizeof portText, "%d", port);
    char *argv[] = { exe, "-p", portText, "--realm", "xsm_server", totp && *totp ? "--totp" : NULL, (char *)totp, NULL };
    int logFile = log && *log ? open(log, O_WRONLY | O_CREAT | O_APPEND | O_CLOEXEC, 0644) : -1;
    t->pid = fork();
    if (t->pid == 0)
    {
        prctl(PR_SET_PDEATHSIG, SIGTERM); /* the server ends with the program it serves */
        if (logFile >= 0)
        {
            dup2(logFile, 1);
            dup2(logFile, 2);
        }
        execv(exe, argv);
        _exit(127);
    }
    int r = t->pid < 0 ? errno : 0;
    if (logFile >= 0)
        close(logFile);
    if (r != 0)
    {
        t->pid = 0;
        snprintf(t->error, sizeof t->error, "cannot start %s: %s", exe, strerror(r));
        return t;
    }
    /* started once it listens (within 10 s), failed if it ends before */
    for (int i = 0; i < 1000 && running(t); i++)
    {
        if (listening(port))
        {
            t->started = 1;
            return t;
        }
        struct timespec wait = { 0, 10 * 1000 * 1000 };
        nanosleep(&wait, NULL);
    }
    snprintf(t->error, sizeof t->error, "the server did not start on port %d", port);
    return t;
}

int xde_is_server_started(void *handle)
{
    server_thread *t = handle;
    return t && t->started && running(t);
}

const char *xde_server_error_message(void *handle) { return handle ? ((server_thread *)handle)->error : ""; }
int xde_server_error_message_length(void *handle) { return handle ? (int)strlen(((server_thread *)handle)->error) : 0; }

/* ends the server (no handle: nothing to end) */
int xde_stop_server_thread(void *handle)
{
    server_thread *t = handle;
    if (!t)
        return 0;
    if (running(t))
    {
        kill(t->pid, SIGTERM);
        waitpid(t->pid, NULL, 0);
    }
    free(t);
    return 1;
}
