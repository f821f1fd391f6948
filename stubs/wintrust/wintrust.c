/* A stand-in for Windows' WinVerifyTrust (wintrust.dll), used when running off Windows under Mono,
 * which loads it as libWintrust.so from beside Setup.exe. A file is trusted (0) only when
 * `osslsigncode verify` accepts its Authenticode signature against the CA file named by the
 * environment variable WINTRUST_CA_FILE, else the system bundle.
 * Build: gcc -shared -fPIC -o libWintrust.so wintrust.c */
#include <errno.h>
#include <fcntl.h>
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

#define TRUST_E_NOSIGNATURE 0x800B0100u
#define CERT_E_UNTRUSTEDROOT 0x800B0109u

extern char **environ;

/* Off Windows, Mono marshals the LPTStr path as UTF-8. */
typedef struct
{
    uint32_t cbStruct;
    const char *pcwszFilePath;
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

/* Only the fields up to pFile are read. */
typedef struct
{
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
} WINTRUST_DATA;

/* osslsigncode's standard output is dropped; its error output tells an unsigned file apart. */
uint32_t WinVerifyTrust(void *hwnd, void *action, WINTRUST_DATA *data)
{
    const char *ca = getenv("WINTRUST_CA_FILE");
    char *argv[] = { "osslsigncode", "verify", "-CAfile", (char *)(ca && *ca ? ca : "/etc/ssl/certs/ca-certificates.crt"),
        "-in", (char *)data->pFile->pcwszFilePath, NULL };
    char err[4096], buf[4096];
    size_t n = 0;
    ssize_t r;
    int fd[2], status = -1;
    pid_t pid;
    posix_spawn_file_actions_t fa;

    if (pipe(fd) != 0)
        return CERT_E_UNTRUSTEDROOT;
    posix_spawn_file_actions_init(&fa);
    posix_spawn_file_actions_addopen(&fa, 1, "/dev/null", O_WRONLY, 0);
    posix_spawn_file_actions_adddup2(&fa, fd[1], 2);
    posix_spawn_file_actions_addclose(&fa, fd[0]);
    posix_spawn_file_actions_addclose(&fa, fd[1]);
    if (posix_spawnp(&pid, "osslsigncode", &fa, NULL, argv, environ) != 0)
        pid = -1;
    posix_spawn_file_actions_destroy(&fa);
    close(fd[1]);
    while ((r = read(fd[0], buf, sizeof buf)) > 0 || (r < 0 && errno == EINTR))
        if (r > 0 && n + r < sizeof err)
        {
            memcpy(err + n, buf, r);
            n += r;
        }
    err[n] = 0;
    close(fd[0]);
    if (pid > 0)
        while (waitpid(pid, &status, 0) < 0 && errno == EINTR)
            ;
    if (pid > 0 && WIFEXITED(status) && WEXITSTATUS(status) == 0)
        return 0;
    return strstr(err, "No signature found") ? TRUST_E_NOSIGNATURE : CERT_E_UNTRUSTEDROOT;
}
