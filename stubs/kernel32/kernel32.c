/*
 * Stand-in for the five Win32 file functions of kernel32.dll that Kaluza.Model imports
 * (src/SafeNativeMethods.cs): CopyFileEx with its progress routine, CreateDirectory, DeleteFile,
 * MoveFile and RemoveDirectory, in their Unicode forms. Mono on Linux has no kernel32.dll; the
 * <dllmap> in Kaluza.Model.dll.config points the imports at this library, which the build makes
 * with gcc when not on Windows.
 *
 * Paths come as UTF-16 and are converted to UTF-8; backslashes are taken as separators, as
 * MONO_IOMAP does. On failure a function returns FALSE and leaves the Win32 error code in errno,
 * which Mono hands to Marshal.GetLastWin32Error for imports marked SetLastError.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef int32_t BOOL;
typedef uint16_t WCHAR;
typedef uint32_t (*PROGRESS_ROUTINE)(int64_t total_size, int64_t total_transferred, int64_t stream_size,
                                     int64_t stream_transferred, uint32_t stream_number, uint32_t reason,
                                     void *source, void *destination, void *data);

enum
{
    ERROR_FILE_NOT_FOUND = 2,
    ERROR_PATH_NOT_FOUND = 3,
    ERROR_ACCESS_DENIED = 5,
    ERROR_NOT_ENOUGH_MEMORY = 8,
    ERROR_GEN_FAILURE = 31,
    ERROR_NOT_SAME_DEVICE = 17,
    ERROR_SHARING_VIOLATION = 32,
    ERROR_FILE_EXISTS = 80,
    ERROR_INVALID_PARAMETER = 87,
    ERROR_DISK_FULL = 112,
    ERROR_INVALID_NAME = 123,
    ERROR_DIR_NOT_EMPTY = 145,
    ERROR_ALREADY_EXISTS = 183,
    ERROR_FILENAME_EXCED_RANGE = 206,
    ERROR_REQUEST_ABORTED = 1235,
};

#define COPY_FILE_FAIL_IF_EXISTS 0x1
#define CALLBACK_CHUNK_FINISHED 0
#define CALLBACK_STREAM_SWITCH 1
#define PROGRESS_CONTINUE 0
#define PROGRESS_CANCEL 1
#define PROGRESS_STOP 2
#define PROGRESS_QUIET 3

/* Converts a UTF-16 path to UTF-8 with '/' for '\'. The caller frees the result. */
static char *to_path(const WCHAR *text)
{
    size_t length = 0, at = 0;
    char *path;

    if (text == NULL)
        return NULL;
    while (text[length] != 0)
        length++;
    path = malloc(length * 3 + 1);
    if (path == NULL)
        return NULL;
    for (size_t i = 0; i < length; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c == '\\')
            c = '/';
        if (c < 0x80)
            path[at++] = (char)c;
        else if (c < 0x800)
        {
            path[at++] = (char)(0xC0 | c >> 6);
            path[at++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            path[at++] = (char)(0xE0 | c >> 12);
            path[at++] = (char)(0x80 | (c >> 6 & 0x3F));
            path[at++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            path[at++] = (char)(0xF0 | c >> 18);
            path[at++] = (char)(0x80 | (c >> 12 & 0x3F));
            path[at++] = (char)(0x80 | (c >> 6 & 0x3F));
            path[at++] = (char)(0x80 | (c & 0x3F));
        }
    }
    path[at] = 0;
    return path;
}

/* Whether the folder that holds path exists: Windows tells a missing file from a missing path. */
static int parent_exists(const char *path)
{
    struct stat info;
    char *parent = strdup(path);
    char *slash = parent != NULL ? strrchr(parent, '/') : NULL;
    int exists;

    if (slash == NULL)
        exists = 1;
    else
    {
        if (slash == parent)
            slash++;
        *slash = 0;
        exists = stat(parent, &info) == 0 && S_ISDIR(info.st_mode);
    }
    free(parent);
    return exists;
}

/* Turns errno after a call on path into the Win32 error code, left in errno; returns FALSE. */
static BOOL fail(int error, const char *path)
{
    int code;

    switch (error)
    {
    case ENOENT:
        code = path != NULL && parent_exists(path) ? ERROR_FILE_NOT_FOUND : ERROR_PATH_NOT_FOUND;
        break;
    case ENOTDIR: code = ERROR_PATH_NOT_FOUND; break;
    case EACCES: case EPERM: case EISDIR: case EROFS: code = ERROR_ACCESS_DENIED; break;
    case ENOMEM: code = ERROR_NOT_ENOUGH_MEMORY; break;
    case EBUSY: case ETXTBSY: code = ERROR_SHARING_VIOLATION; break;
    case EEXIST: code = ERROR_ALREADY_EXISTS; break;
    case EINVAL: code = ERROR_INVALID_PARAMETER; break;
    case ENOSPC: code = ERROR_DISK_FULL; break;
    case EILSEQ: code = ERROR_INVALID_NAME; break;
    case ENOTEMPTY: code = ERROR_DIR_NOT_EMPTY; break;
    case EXDEV: code = ERROR_NOT_SAME_DEVICE; break;
    case ENAMETOOLONG: code = ERROR_FILENAME_EXCED_RANGE; break;
    default: code = ERROR_GEN_FAILURE; break;
    }
    errno = code;
    return 0;
}

/* Copies the file source to target; the progress routine and *cancel may stop it. */
static BOOL copy_file(const char *source, const char *target, PROGRESS_ROUTINE progress, void *data,
                      const int32_t *cancel, uint32_t flags)
{
    char buffer[1 << 15];
    struct stat info;
    int64_t copied = 0;
    int in, out, error = 0, aborted = 0;
    ssize_t count;

    in = open(source, O_RDONLY);
    if (in < 0)
        return fail(errno, source);
    if (fstat(in, &info) != 0)
        error = errno;
    else if (S_ISDIR(info.st_mode))
        error = EISDIR;
    if (error != 0)
    {
        close(in);
        return fail(error, source);
    }
    out = open(target, O_WRONLY | O_CREAT | O_TRUNC | (flags & COPY_FILE_FAIL_IF_EXISTS ? O_EXCL : 0),
               info.st_mode & 0777);
    if (out < 0)
    {
        error = errno;
        close(in);
        if (error == EEXIST)
        {
            errno = ERROR_FILE_EXISTS;
            return 0;
        }
        return fail(error, target);
    }

    if (progress != NULL && progress(info.st_size, 0, info.st_size, 0, 1, CALLBACK_STREAM_SWITCH,
                                     (void *)(intptr_t)in, (void *)(intptr_t)out, data) != PROGRESS_CONTINUE)
        progress = NULL;
    while (!aborted && (count = read(in, buffer, sizeof buffer)) != 0)
    {
        if (count < 0 || write(out, buffer, (size_t)count) != count)
        {
            error = errno;
            break;
        }
        copied += count;
        if (cancel != NULL && *cancel != 0)
            aborted = PROGRESS_CANCEL;
        else if (progress != NULL)
        {
            uint32_t answer = progress(info.st_size, copied, info.st_size, copied, 1, CALLBACK_CHUNK_FINISHED,
                                       (void *)(intptr_t)in, (void *)(intptr_t)out, data);
            if (answer == PROGRESS_CANCEL || answer == PROGRESS_STOP)
                aborted = (int)answer;
            else if (answer == PROGRESS_QUIET)
                progress = NULL;
        }
    }
    close(in);
    if (close(out) != 0 && error == 0)
        error = errno;
    if (error != 0 || aborted != 0)
    {
        unlink(target);
        if (aborted != 0)
        {
            errno = ERROR_REQUEST_ABORTED;
            return 0;
        }
        return fail(error, target);
    }
    return 1;
}

BOOL CopyFileExW(const WCHAR *existing_file_name, const WCHAR *new_file_name, PROGRESS_ROUTINE progress,
                void *data, int32_t *cancel, uint32_t flags)
{
    char *source = to_path(existing_file_name), *target = to_path(new_file_name);
    BOOL done = source != NULL && target != NULL
        ? copy_file(source, target, progress, data, cancel, flags)
        : fail(EINVAL, NULL);
    int error = errno;

    free(source);
    free(target);
    errno = error;
    return done;
}

BOOL CreateDirectoryW(const WCHAR *path_name, void *security_attributes)
{
    char *path = to_path(path_name);
    BOOL done;

    (void)security_attributes;
    if (path == NULL)
        return fail(EINVAL, NULL);
    done = mkdir(path, 0777) == 0 || fail(errno == ENOENT ? ENOTDIR : errno, path);
    free(path);
    return done;
}

BOOL DeleteFileW(const WCHAR *file_name)
{
    char *path = to_path(file_name);
    BOOL done;

    if (path == NULL)
        return fail(EINVAL, NULL);
    done = unlink(path) == 0 || fail(errno, path);
    free(path);
    return done;
}

/* Renames a file or folder; an existing target is an error. A file moves to another volume by copy. */
BOOL MoveFileW(const WCHAR *existing_file_name, const WCHAR *new_file_name)
{
    char *source = to_path(existing_file_name), *target = to_path(new_file_name);
    struct stat info, existing;
    BOOL done;
    int error;

    if (source == NULL || target == NULL)
        done = fail(EINVAL, NULL);
    else if (lstat(source, &info) != 0)
        done = fail(errno, source);
    else if (lstat(target, &existing) == 0)
        done = fail(EEXIST, target);
    else if (rename(source, target) == 0)
        done = 1;
    else if (errno == EXDEV && !S_ISDIR(info.st_mode))
        done = copy_file(source, target, NULL, NULL, NULL, COPY_FILE_FAIL_IF_EXISTS)
            && (unlink(source) == 0 || fail(errno, source));
    else
        done = fail(errno, target);
    error = errno;
    free(source);
    free(target);
    errno = error;
    return done;
}

BOOL RemoveDirectoryW(const WCHAR *path_name)
{
    char *path = to_path(path_name);
    BOOL done;

    if (path == NULL)
        return fail(EINVAL, NULL);
    done = rmdir(path) == 0 || fail(errno == EEXIST ? ENOTEMPTY : errno, path);
    free(path);
    return done;
}
