/*
 * Stand-in for the native oggdec.dll that OggDecoder.cs calls, which is not part of the project.
 * Decodes a whole Ogg Vorbis file held in memory, through Debian's libvorbisfile, into a buffer of
 * interleaved 16-bit little-endian PCM that this library allocates; OggFreeBuffer releases it.
 * Built as liboggdec.so beside the program, where Mono finds a DllImport of "oggdec.dll".
 */
#include <stdlib.h>
#include <string.h>
#include <vorbis/vorbisfile.h>

typedef struct
{
    const unsigned char *data;
    size_t size;
    size_t position;
} MemorySource;

static size_t ReadMemory(void *destination, size_t size, size_t count, void *source)
{
    MemorySource *s = source;
    size_t bytes = size * count;
    if (bytes > s->size - s->position)
        bytes = s->size - s->position;
    memcpy(destination, s->data + s->position, bytes);
    s->position += bytes;
    return size ? bytes / size : 0;
}

static int SeekMemory(void *source, ogg_int64_t offset, int whence)
{
    MemorySource *s = source;
    ogg_int64_t base = whence == SEEK_SET ? 0 : whence == SEEK_CUR ? (ogg_int64_t)s->position : (ogg_int64_t)s->size;
    if (base + offset < 0 || base + offset > (ogg_int64_t)s->size)
        return -1;
    s->position = (size_t)(base + offset);
    return 0;
}

static long TellMemory(void *source)
{
    return (long)((MemorySource *)source)->position;
}

/* outputSize counts samples per channel. On a file that does not decode, all outputs are zero. */
void OggDecode(const unsigned char *input, unsigned int inputSize, char **output, unsigned int *outputSize, int *channels)
{
    MemorySource source = { input, inputSize, 0 };
    ov_callbacks callbacks = { ReadMemory, SeekMemory, NULL, TellMemory };
    OggVorbis_File file;
    size_t capacity = 1 << 16, used = 0;
    char *buffer;
    int section;

    *output = NULL;
    *outputSize = 0;
    *channels = 0;
    if (ov_open_callbacks(&source, &file, NULL, 0, callbacks) != 0)
        return;

    buffer = malloc(capacity);
    for (;;)
    {
        long got;
        if (capacity - used < 4096)
            buffer = realloc(buffer, capacity *= 2);
        got = ov_read(&file, buffer + used, (int)(capacity - used), 0, 2, 1, &section);
        if (got == OV_HOLE)
            continue;
        if (got <= 0)
            break;
        used += got;
    }

    *channels = ov_info(&file, -1)->channels;
    *output = buffer;
    *outputSize = (unsigned int)(used / (2 * *channels));
    ov_clear(&file);
}

void OggFreeBuffer(void *buffer)
{
    free(buffer);
}
