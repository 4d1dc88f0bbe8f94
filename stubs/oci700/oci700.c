/* Stand-in for OCI700.dll, the library of the Siemens OCI700 USB-BSB/LPB service interface, with a
 * Siemens BSB boiler on the far side of the interface. Galdetor's SiemensBSBBoilerController imports
 * the six Wrapper* functions below (DllImport "OCI700.dll"; Mono loads this file built as
 * libOCI700.so from the exe's folder). Nothing else of the real library is stood in for.
 *
 * The boiler is a table of BSB datapoints (object number, size, value), the image below; it is
 * held in this process, answers read frames from it, and write frames change it. Frames are those
 * of SiemensBSBMessage:
 *   78 L dst 28 CC 02 00 14 svc 05 destAK objHi objLo [data] ckHi ckLo
 *   L = frame length - 1; svc 01 read, 00 write, 06 identification; destAK 05 = the boiler;
 *   checksum = ~(sum of ~b over every byte before it), 16 bit, high byte first.
 * Answers have the same layout with the two address bytes (2, 3) swapped and svc | 0x80:
 *   read           -> data = 00 (value valid) + the value, big-endian, as many bytes as its size
 *   identification -> data = device family, device variant (objects 6225, 6226: the boiler code
 *                     and parameter type that DeviceIdentifier reads from bytes 0 and 1)
 *   write          -> no data; the frame's data is 01 (value valid) + the new value
 *   unknown object -> svc 0x88, no data
 * Frames for another address, or with a wrong length or checksum, get no answer.
 * Writing FF to object 1767 clears the error history (objects marked HISTORY).
 *
 * The medium argument is RS_232_INTERFACE.OCI700 (0); calls for another medium fail. Return values
 * as the controller reads them: 0 = success; WrapperIsConnected 0 = connected, 1 = not connected.
 *
 * Build: gcc -shared -fPIC -O2 -Wall -o libOCI700.so oci700.c -lpthread
 */
#include <pthread.h>
#include <stddef.h>
#include <stdint.h>
#include <string.h>
#include <time.h>

#define OCI700_MEDIUM 0 /* RS_232_INTERFACE.OCI700 */

#define START_BYTE 0x78
#define BOILER_ADDRESS 0x05
#define MIN_FRAME 15
#define MAX_FRAME 64
#define DATA_INDEX 13

#define SVC_WRITE 0x00
#define SVC_READ 0x01
#define SVC_IDENTIFICATION 0x06
#define SVC_ANSWER 0x80
#define SVC_ERROR 0x88

#define IDENTIFICATION_OBJECT 100
#define RESET_ERRORS_OBJECT 1767

/* flags of a datapoint */
#define READ_ONLY 0x01
#define HISTORY 0x02 /* part of the error history, cleared by the error reset */

struct datapoint {
	uint16_t object;
	uint8_t size;
	uint8_t flags;
	uint8_t value[8]; /* big-endian, as on the bus */
};

/* The boiler's datapoints and their values at power-up. */
static struct datapoint image[] = {
	/* identification */
	{ 6225, 1, READ_ONLY, { 20 } },          /* device family (the boiler code) */
	{ 6226, 1, READ_ONLY, { 1 } },           /* device variant (the parameter type) */
	{ 6224, 2, READ_ONLY, { 0x00, 0x96 } },  /* software version, hundredths: 1.50 */
	/* parameters */
	{ 700, 1, 0, { 75 } },                   /* maximum flow temperature, degC */
	{ 701, 1, 0, { 55 } },                   /* hot water setpoint, degC */
	{ 702, 2, 0, { 0x00, 0xB4 } },           /* pump post-run time, s: 180 */
	/* actual values */
	{ 8310, 2, READ_ONLY, { 0x02, 0x64 } },  /* flow temperature, 0.1 degC: 61.2 */
	{ 8314, 2, READ_ONLY, { 0x01, 0xC7 } },  /* return temperature, 0.1 degC: 45.5 */
	{ 8005, 1, READ_ONLY, { 3 } },           /* boiler state */
	/* counters */
	{ 8330, 4, READ_ONLY, { 0x00, 0x00, 0x09, 0xB0 } }, /* burner hours: 2480 */
	{ 8331, 4, READ_ONLY, { 0x00, 0x00, 0x3B, 0xD8 } }, /* burner starts: 15320 */
	/* error history: four entries of error code and operating hours at the error */
	{ 6800, 2, READ_ONLY | HISTORY, { 0x00, 133 } },
	{ 6801, 4, READ_ONLY | HISTORY, { 0x00, 0x00, 0x09, 0x06 } }, /* 2310 h */
	{ 6802, 2, READ_ONLY | HISTORY, { 0x00, 10 } },
	{ 6803, 4, READ_ONLY | HISTORY, { 0x00, 0x00, 0x08, 0xF7 } }, /* 2295 h */
	{ 6804, 2, READ_ONLY | HISTORY, { 0x00, 151 } },
	{ 6805, 4, READ_ONLY | HISTORY, { 0x00, 0x00, 0x07, 0xC0 } }, /* 1984 h */
	{ 6806, 2, READ_ONLY | HISTORY, { 0x00, 0 } },
	{ 6807, 4, READ_ONLY | HISTORY, { 0x00, 0x00, 0x00, 0x00 } },
	/* command: FF resets the error history */
	{ RESET_ERRORS_OBJECT, 1, 0, { 0 } },
};

#define IMAGE_SIZE (sizeof(image) / sizeof(image[0]))

/* frames received from the bus, waiting for WrapperRead */
#define QUEUE_SIZE 32
static struct frame {
	uint8_t bytes[MAX_FRAME];
	size_t length;
} queue[QUEUE_SIZE];
static int queue_head, queue_count;

static int connected;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static struct datapoint *find(uint16_t object)
{
	for (size_t i = 0; i < IMAGE_SIZE; i++) {
		if (image[i].object == object)
			return &image[i];
	}
	return NULL;
}

static uint16_t checksum(const uint8_t *bytes, size_t length)
{
	uint16_t sum = 0;
	for (size_t i = 0; i < length; i++)
		sum += (uint8_t)~bytes[i];
	return (uint16_t)~sum;
}

/* Queues the boiler's answer to a request frame: its header, the answer service, its data. */
static void answer(const uint8_t *request, uint8_t service, const uint8_t *data, size_t length)
{
	struct frame *frame;
	uint8_t *a;
	size_t size = MIN_FRAME + length;
	uint16_t sum;

	if (size > MAX_FRAME)
		return;
	if (queue_count == QUEUE_SIZE) { /* a full receive buffer loses its oldest frame */
		queue_head = (queue_head + 1) % QUEUE_SIZE;
		queue_count--;
	}
	frame = &queue[(queue_head + queue_count++) % QUEUE_SIZE];
	a = frame->bytes;
	memcpy(a, request, DATA_INDEX);
	a[1] = (uint8_t)(size - 1);
	a[2] = request[3];
	a[3] = request[2];
	a[8] = service;
	if (length)
		memcpy(a + DATA_INDEX, data, length);
	sum = checksum(a, size - 2);
	a[size - 2] = (uint8_t)(sum >> 8);
	a[size - 1] = (uint8_t)sum;
	frame->length = size;
}

/* The boiler handles one frame from the bus. */
static void receive(const uint8_t *f, size_t length)
{
	uint16_t object;
	struct datapoint *dp, *family, *variant;
	uint8_t data[1 + sizeof dp->value];
	size_t data_length;

	if (length < MIN_FRAME || length > MAX_FRAME || f[0] != START_BYTE || f[1] != length - 1)
		return;
	if (checksum(f, length - 2) != (uint16_t)((f[length - 2] << 8) | f[length - 1]))
		return;
	if (f[10] != BOILER_ADDRESS)
		return;
	object = (uint16_t)((f[11] << 8) | f[12]);
	data_length = length - MIN_FRAME;

	switch (f[8]) {
	case SVC_IDENTIFICATION:
		family = find(6225);
		variant = find(6226);
		if (object != IDENTIFICATION_OBJECT || !family || !variant)
			break;
		data[0] = family->value[0];
		data[1] = variant->value[0];
		answer(f, SVC_IDENTIFICATION | SVC_ANSWER, data, 2);
		return;
	case SVC_READ:
		dp = find(object);
		if (!dp || data_length != 0)
			break;
		data[0] = 0x00;
		memcpy(data + 1, dp->value, dp->size);
		answer(f, SVC_READ | SVC_ANSWER, data, 1 + dp->size);
		return;
	case SVC_WRITE:
		dp = find(object);
		if (!dp || (dp->flags & READ_ONLY) || data_length != 1u + dp->size || f[DATA_INDEX] != 0x01)
			break;
		memcpy(dp->value, f + DATA_INDEX + 1, dp->size);
		if (object == RESET_ERRORS_OBJECT && dp->value[0] == 0xFF) {
			for (size_t i = 0; i < IMAGE_SIZE; i++) {
				if (image[i].flags & HISTORY)
					memset(image[i].value, 0, sizeof image[i].value);
			}
			dp->value[0] = 0;
		}
		answer(f, SVC_WRITE | SVC_ANSWER, NULL, 0);
		return;
	}
	answer(f, SVC_ERROR, NULL, 0);
}

int WrapperConnect(int64_t medium)
{
	if (medium != OCI700_MEDIUM)
		return 1;
	pthread_mutex_lock(&lock);
	connected = 1;
	pthread_mutex_unlock(&lock);
	return 0;
}

int WrapperIsConnected(int64_t medium)
{
	int result;
	pthread_mutex_lock(&lock);
	result = (medium == OCI700_MEDIUM && connected) ? 0 : 1;
	pthread_mutex_unlock(&lock);
	return result;
}

int WrapperDisconnect(int64_t medium)
{
	if (medium != OCI700_MEDIUM)
		return 1;
	pthread_mutex_lock(&lock);
	connected = 0;
	queue_count = 0;
	pthread_mutex_unlock(&lock);
	return 0;
}

/* Sends a frame to the bus; the boiler's answer is received at once. */
int WrapperWrite(uint8_t msgcode, const uint8_t *data, uint32_t length, int medium)
{
	(void)msgcode;
	if (medium != OCI700_MEDIUM || !data)
		return 1;
	pthread_mutex_lock(&lock);
	if (!connected) {
		pthread_mutex_unlock(&lock);
		return 1;
	}
	receive(data, length);
	pthread_mutex_unlock(&lock);
	return 0;
}

/* Hands over the next received frame (at most 255 bytes, the caller's buffer), waiting up to
 * timeout_ms for one; *length is 0 when none came. msgcode gets an empty code. */
int WrapperRead(char *msgcode, uint8_t *data, size_t *length, uint32_t timeout_ms, int medium)
{
	struct timespec pause = { timeout_ms / 1000, (long)(timeout_ms % 1000) * 1000000L };
	int waited = 0;

	if (medium != OCI700_MEDIUM || !data || !length)
		return 1;
	if (msgcode)
		msgcode[0] = '\0';
	for (;;) {
		pthread_mutex_lock(&lock);
		if (!connected) {
			pthread_mutex_unlock(&lock);
			return 1;
		}
		if (queue_count > 0) {
			struct frame *frame = &queue[queue_head];
			memcpy(data, frame->bytes, frame->length);
			*length = frame->length;
			queue_head = (queue_head + 1) % QUEUE_SIZE;
			queue_count--;
			pthread_mutex_unlock(&lock);
			return 0;
		}
		pthread_mutex_unlock(&lock);
		if (waited) {
			*length = 0;
			return 0;
		}
		nanosleep(&pause, NULL);
		waited = 1;
	}
}

/* Drops what was received and not read. */
void WrapperCleanUp(void)
{
	pthread_mutex_lock(&lock);
	queue_count = 0;
	pthread_mutex_unlock(&lock);
}
