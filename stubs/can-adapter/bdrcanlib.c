/* Stand-in for BDRcanLib.dll, the library of the USB-CAN adapter behind the "RENDALIX CAN" port,
 * with a CANopen boiler controller (node 1) on the bus. Galdetor's CANopenConnector imports the six
 * BDRcan_* functions below (DllImport "BDRcanLib.dll"; Mono loads this file built as
 * libBDRcanLib.so from the exe's folder); their contract is the one CANopenConnector's top comment
 * gives. Nothing else of the real library is stood in for.
 *
 * The library carries SDO reads and writes to the object dictionary of node 1, which is held in
 * this process: reads come from it, writes change it. Other nodes do not answer (SDO timeout).
 * Values are little-endian, as CANopen sends them. What the node does, as the controller's callers
 * expect it (CANopenBoilerController, CANopenFunctionFactory, CANopenChannelController):
 * - SDO channels: the node listens on its default channel (Tx 0x600 + node, Rx 0x580 + node) and
 *   on the channels it has handed out. Reading 0x4004 hands out channel n (1..4; when all are in
 *   use, the one used longest ago is taken back), which then has the CAN ids
 *   Tx (n - 1) * 256 + 0x240 + node, Rx (n - 1) * 256 + 0x1C0 + node. A request on any other ids
 *   gets no answer (SDO timeout).
 * - Access levels: every channel has a level, 0 on the default channel and 1 on a new channel; an
 *   object is read or written only from a channel of at least its read or write level
 *   (unsupported access otherwise). 0x4002 reads the channel's level.
 * - Log-in: 0x4001 gives a new token on every read. Writing the level L (0x4003 sub 3) and then the
 *   two key words (sub 1, sub 2) raises the channel to L when the key words are the TEA encryption
 *   of {L, L} with the key {0, serial number (0x2001 sub 0x0A), the last token of this channel, L}.
 * - Error log: arrays 0x2004 (type: 0 failure, 3 error), 0x2005 (code), 0x2006 (operating hours),
 *   32 entries each, sub 0 = number of entries; writing 0 to 0x1003 sub 0 clears the log.
 * - Commands: a command frame written to 0x4000 sub 1 (sender, node, 0x05, length, command,
 *   extended command, data) is carried out at once: sub 2 (the command state) becomes 2 (done) and
 *   sub 3 holds the answer frame (node, sender, 0x06 acknowledged or 0x15 refused, length, command,
 *   extended command). The node knows the command reset device (0x31), which it acknowledges.
 *
 * Return codes (CANopenProtocol.GetBDRcanLibErrorstring): 0 success, 10 not initialised, 11 not
 * started, 12 already initialised, 13 already started, 31 SDO timeout, 32 invalid value (size or
 * key), 50 no such subindex, 51 no such index, 52 write only, 53 read only, 54 unsupported access.
 *
 * Build: gcc -shared -fPIC -O2 -Wall -o libBDRcanLib.so bdrcanlib.c -lpthread
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>

#define NO_ERROR 0
#define NOT_INITIALIZED 10
#define NOT_STARTED 11
#define ALREADY_INITIALIZED 12
#define ALREADY_STARTED 13
#define SDO_TIMEOUT 31
#define SDO_INVALID_VALUE 32
#define SDO_OBJECT_NOT_EXISTS 50
#define SDO_INDEX_NOT_EXISTS 51
#define SDO_WRITE_ONLY 52
#define SDO_READ_ONLY 53
#define SDO_UNSUPPORTED_ACCESS 54

#define NODE_ID 1
#define CHANNELS 4
#define LOG_ENTRIES 32
#define MAX_SIZE 20

/* CANopen data type codes, as CANopenProtocol.GetDatatypeCode gives them */
#define INT16 0x03
#define UINT8 0x05
#define UINT16 0x06
#define UINT32 0x07
#define VISIBLESTRING 0x09
#define OCTETSTRING 0x0A

#define R 0x01
#define W 0x02

struct object {
	uint16_t index;
	uint8_t sub;
	uint8_t type;
	uint8_t size;    /* bytes; for a string the most it holds */
	uint8_t access;  /* R, W */
	uint8_t readlevel, writelevel;
	uint8_t length;  /* bytes held now (a string may hold fewer than size) */
	uint8_t value[MAX_SIZE];
};

#define U8(v) 1, { (uint8_t)(v) }
#define U16(v) 2, { (uint8_t)(v), (uint8_t)((v) >> 8) }
#define U32(v) 4, { (uint8_t)(v), (uint8_t)((v) >> 8), (uint8_t)((v) >> 16), (uint8_t)((v) >> 24) }

/* The object dictionary of node 1 at power-up; 0x2004-0x2006, 0x1003, 0x4001, 0x4002 and 0x4004
 * are handled below. */
static struct object dictionary[] = {
	/* slave assignment: the highest node listed, and node 1 itself */
	{ 0x1F85, 0x00, UINT8, 1, R, 0, 0, U8(1) },
	{ 0x1F85, 0x01, UINT32, 4, R, 0, 0, U32(0x0000004Cu) },
	/* identification */
	{ 0x2001, 0x02, UINT16, 2, R, 0, 0, U16(48) },          /* device type: the boiler code */
	{ 0x2001, 0x03, UINT16, 2, R, 0, 0, U16(203) },         /* software version, hundredths */
	{ 0x2001, 0x05, UINT16, 2, R, 0, 0, U16(1) },           /* device type model: the parameter type */
	{ 0x2001, 0x0A, UINT32, 4, R, 0, 0, U32(12345678u) },   /* serial number */
	{ 0x300F, 0x00, VISIBLESTRING, 20, R, 0, 0, 17, "RENDALIX stand-in" },
	/* parameters */
	{ 0x3001, 0x01, UINT8, 1, R | W, 1, 1, U8(80) },        /* maximum flow temperature, degC */
	{ 0x3001, 0x02, UINT8, 1, R | W, 1, 1, U8(60) },        /* hot water setpoint, degC */
	{ 0x3001, 0x03, UINT16, 2, R | W, 1, 2, U16(120) },     /* pump post-run time, s */
	{ 0x3001, 0x04, UINT8, 1, R | W, 1, 3, U8(100) },       /* maximum power, % */
	/* actual values */
	{ 0x3100, 0x01, INT16, 2, R, 1, 0, U16(612) },          /* flow temperature, 0.1 degC */
	{ 0x3100, 0x02, INT16, 2, R, 1, 0, U16(455) },          /* return temperature, 0.1 degC */
	{ 0x3100, 0x03, INT16, 2, R, 1, 0, U16(-35) },          /* outside temperature, 0.1 degC */
	{ 0x3100, 0x04, UINT8, 1, R, 1, 0, U8(42) },            /* burner power, % */
	{ 0x3100, 0x05, UINT8, 1, R, 1, 0, U8(3) },             /* boiler state */
	/* counters */
	{ 0x3200, 0x01, UINT32, 4, R, 1, 0, U32(5120) },        /* burner hours */
	{ 0x3200, 0x02, UINT32, 4, R, 1, 0, U32(23456) },       /* burner starts */
	/* log-in: key words and requested level */
	{ 0x4003, 0x01, UINT32, 4, W, 0, 1, U32(0) },
	{ 0x4003, 0x02, UINT32, 4, W, 0, 1, U32(0) },
	{ 0x4003, 0x03, UINT8, 1, W, 0, 1, U8(0) },
	/* commands: the command frame, the command state and the answer frame */
	{ 0x4000, 0x01, OCTETSTRING, 20, W, 0, 1, 0, { 0 } },
	{ 0x4000, 0x02, UINT8, 1, R, 0, 0, U8(0) },
	{ 0x4000, 0x03, OCTETSTRING, 20, R, 0, 0, 0, { 0 } },
};

#define DICTIONARY_SIZE (sizeof(dictionary) / sizeof(dictionary[0]))

/* the error log behind 0x2004 (type), 0x2005 (code), 0x2006 (operating hours) */
static struct entry {
	uint8_t type;
	uint16_t code;
	uint32_t hours;
} error_log[LOG_ENTRIES] = {
	{ 0, 12, 4980 },  /* failure (locking) 12 */
	{ 3, 35, 5010 },  /* error (blocking) 35 */
	{ 3, 81, 5100 },  /* error (blocking) 81 */
};
static uint8_t error_count = 3;

/* SDO channels: 0 is the default channel, 1..CHANNELS those handed out */
static struct channel {
	int in_use;
	unsigned long last_use;
	uint8_t level;
	uint32_t token;
} channels[CHANNELS + 1];
static unsigned long clock_ticks;
static uint32_t token_state = 0x2545F491u;

static int initialized, started;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void tea_encrypt(uint32_t v[2], const uint32_t k[4])
{
	uint32_t y = v[0], z = v[1], sum = 0, delta = 0x9E3779B9u;
	for (int i = 0; i < 32; i++) {
		sum += delta;
		y += ((z << 4) + k[0]) ^ (z + sum) ^ ((z >> 5) + k[1]);
		z += ((y << 4) + k[2]) ^ (y + sum) ^ ((y >> 5) + k[3]);
	}
	v[0] = y;
	v[1] = z;
}

static uint32_t get_u32(const uint8_t *b)
{
	return (uint32_t)b[0] | ((uint32_t)b[1] << 8) | ((uint32_t)b[2] << 16) | ((uint32_t)b[3] << 24);
}

static void put(uint8_t *b, uint32_t value, int size)
{
	for (int i = 0; i < size; i++)
		b[i] = (uint8_t)(value >> (8 * i));
}

static struct object *find(uint16_t index, uint8_t sub, int *index_exists)
{
	*index_exists = 0;
	for (size_t i = 0; i < DICTIONARY_SIZE; i++) {
		if (dictionary[i].index == index) {
			*index_exists = 1;
			if (dictionary[i].sub == sub)
				return &dictionary[i];
		}
	}
	return NULL;
}

/* The channel a request on these CAN ids reaches, or NULL when the node does not listen there. */
static struct channel *channel_of(uint8_t node, uint16_t tx, uint16_t rx)
{
	if (node != NODE_ID)
		return NULL;
	if (tx == 0x600 + node && rx == 0x580 + node)
		return &channels[0];
	for (int n = 1; n <= CHANNELS; n++) {
		if (channels[n].in_use && tx == (n - 1) * 256 + 0x240 + node && rx == (n - 1) * 256 + 0x1C0 + node)
			return &channels[n];
	}
	return NULL;
}

static uint8_t hand_out_channel(void)
{
	int chosen = 1;
	for (int n = 1; n <= CHANNELS; n++) {
		if (!channels[n].in_use) {
			chosen = n;
			break;
		}
		if (channels[n].last_use < channels[chosen].last_use)
			chosen = n;
	}
	channels[chosen].in_use = 1;
	channels[chosen].last_use = ++clock_ticks;
	channels[chosen].level = 1;
	channels[chosen].token = 0;
	return (uint8_t)chosen;
}

/* Reads an object into value; returns the code and sets *length. */
static int read_object(struct channel *channel, uint16_t index, uint8_t sub, uint8_t *value, uint16_t *length)
{
	int index_exists;
	struct object *object;

	if (index >= 0x2004 && index <= 0x2006) {
		int size = index == 0x2004 ? 1 : index == 0x2005 ? 2 : 4;
		if (channel->level < 1)
			return SDO_UNSUPPORTED_ACCESS;
		if (sub == 0) {
			value[0] = error_count;
			*length = 1;
		} else if (sub <= LOG_ENTRIES) {
			struct entry *e = &error_log[sub - 1];
			put(value, index == 0x2004 ? e->type : index == 0x2005 ? e->code : e->hours, size);
			*length = (uint16_t)size;
		} else {
			return SDO_OBJECT_NOT_EXISTS;
		}
		return NO_ERROR;
	}
	if (index == 0x1003) {
		if (sub != 0)
			return SDO_OBJECT_NOT_EXISTS;
		value[0] = error_count;
		*length = 1;
		return NO_ERROR;
	}
	if (index == 0x4004 || index == 0x4002 || index == 0x4001) {
		if (sub != 0)
			return SDO_OBJECT_NOT_EXISTS;
		if (index == 0x4004) {
			value[0] = hand_out_channel();
			*length = 1;
		} else if (index == 0x4002) {
			value[0] = channel->level;
			*length = 1;
		} else {
			if (channel->level < 1)
				return SDO_UNSUPPORTED_ACCESS;
			token_state = token_state * 1664525u + 1013904223u;
			channel->token = token_state;
			put(value, channel->token, 4);
			*length = 4;
		}
		return NO_ERROR;
	}

	object = find(index, sub, &index_exists);
	if (!object)
		return index_exists ? SDO_OBJECT_NOT_EXISTS : SDO_INDEX_NOT_EXISTS;
	if (!(object->access & R))
		return SDO_WRITE_ONLY;
	if (channel->level < object->readlevel)
		return SDO_UNSUPPORTED_ACCESS;
	memcpy(value, object->value, object->length);
	*length = object->length;
	return NO_ERROR;
}

static int write_object(struct channel *channel, uint16_t index, uint8_t sub, const uint8_t *value, uint16_t length)
{
	int index_exists;
	struct object *object;

	if (index >= 0x2004 && index <= 0x2006)
		return SDO_READ_ONLY;
	if (index == 0x4004 || index == 0x4002 || index == 0x4001)
		return sub == 0 ? SDO_READ_ONLY : SDO_OBJECT_NOT_EXISTS;
	if (index == 0x1003) {
		if (sub != 0)
			return SDO_OBJECT_NOT_EXISTS;
		if (channel->level < 2)
			return SDO_UNSUPPORTED_ACCESS;
		if (length != 1 || value[0] != 0)
			return SDO_INVALID_VALUE;
		error_count = 0;
		memset(error_log, 0, sizeof error_log);
		return NO_ERROR;
	}

	object = find(index, sub, &index_exists);
	if (!object)
		return index_exists ? SDO_OBJECT_NOT_EXISTS : SDO_INDEX_NOT_EXISTS;
	if (!(object->access & W))
		return SDO_READ_ONLY;
	if (channel->level < object->writelevel)
		return SDO_UNSUPPORTED_ACCESS;
	if (object->type == VISIBLESTRING || object->type == OCTETSTRING ? length > object->size : length != object->size)
		return SDO_INVALID_VALUE;
	if (index == 0x4000 && sub == 0x01) {
		/* the command is carried out: its state is done and its answer is there */
		int found;
		struct object *answer = find(0x4000, 0x03, &found);
		if (length < 6)
			return SDO_INVALID_VALUE;
		answer->value[0] = NODE_ID;
		answer->value[1] = value[0];
		answer->value[2] = value[4] == 0x31 ? 0x06 : 0x15;
		answer->value[3] = 6;
		answer->value[4] = value[4];
		answer->value[5] = value[5];
		answer->length = 6;
		find(0x4000, 0x02, &found)->value[0] = 2;
	}

	if (index == 0x4003 && sub == 0x02) {
		/* the second key word completes the log-in */
		int found;
		uint8_t level = find(0x4003, 0x03, &found)->value[0];
		uint32_t serial = get_u32(find(0x2001, 0x0A, &found)->value);
		uint32_t key[4] = { 0, serial, channel->token, level };
		uint32_t words[2] = { level, level };
		tea_encrypt(words, key);
		if (level < 1 || level > 5 || words[0] != get_u32(find(0x4003, 0x01, &found)->value)
		    || words[1] != get_u32(value))
			return SDO_INVALID_VALUE;
		channel->level = level;
	}
	memcpy(object->value, value, length);
	object->length = (uint8_t)length;
	return NO_ERROR;
}

int BDRcan_Initialize(void)
{
	int result = NO_ERROR;
	pthread_mutex_lock(&lock);
	if (initialized)
		result = ALREADY_INITIALIZED;
	initialized = 1;
	pthread_mutex_unlock(&lock);
	return result;
}

int BDRcan_Start(void)
{
	int result = NO_ERROR;
	pthread_mutex_lock(&lock);
	if (!initialized)
		result = NOT_INITIALIZED;
	else if (started)
		result = ALREADY_STARTED;
	else
		started = 1;
	pthread_mutex_unlock(&lock);
	return result;
}

int BDRcan_Stop(void)
{
	int result = NO_ERROR;
	pthread_mutex_lock(&lock);
	if (!started)
		result = NOT_STARTED;
	started = 0;
	pthread_mutex_unlock(&lock);
	return result;
}

int BDRcan_Deinitialize(void)
{
	int result = NO_ERROR;
	pthread_mutex_lock(&lock);
	if (!initialized)
		result = NOT_INITIALIZED;
	initialized = 0;
	started = 0;
	pthread_mutex_unlock(&lock);
	return result;
}

/* The channel a request on a started adapter reaches, its use counted; the code why none
 * otherwise. Called with the lock held. */
static int reach(uint8_t node, uint16_t tx, uint16_t rx, struct channel **channel)
{
	if (!initialized)
		return NOT_INITIALIZED;
	if (!started)
		return NOT_STARTED;
	if (!(*channel = channel_of(node, tx, rx)))
		return SDO_TIMEOUT;
	(*channel)->last_use = ++clock_ticks;
	return NO_ERROR;
}

/* Reads the object into buffer; *length is the buffer's size on entry and the bytes read on return. */
int BDRcan_ReadSDO(uint8_t nodeId, uint16_t index, uint8_t subIndex, uint8_t dataType,
                   uint16_t txChannel, uint16_t rxChannel, uint8_t transferMode,
                   uint8_t *buffer, uint16_t *length)
{
	uint8_t value[MAX_SIZE];
	uint16_t read = 0;
	struct channel *channel;
	int result;

	(void)dataType;
	(void)transferMode;
	if (!buffer || !length)
		return SDO_INVALID_VALUE;
	pthread_mutex_lock(&lock);
	result = reach(nodeId, txChannel, rxChannel, &channel);
	if (result == NO_ERROR) {
		result = read_object(channel, index, subIndex, value, &read);
		if (result == NO_ERROR && read > *length)
			result = SDO_INVALID_VALUE;
		if (result == NO_ERROR) {
			memcpy(buffer, value, read);
			*length = read;
		}
	}
	pthread_mutex_unlock(&lock);
	return result;
}

int BDRcan_WriteSDO(uint8_t nodeId, uint16_t index, uint8_t subIndex, uint8_t dataType,
                    uint16_t txChannel, uint16_t rxChannel, uint8_t transferMode,
                    const uint8_t *buffer, uint16_t length)
{
	struct channel *channel;
	int result;

	(void)dataType;
	(void)transferMode;
	if (!buffer && length)
		return SDO_INVALID_VALUE;
	pthread_mutex_lock(&lock);
	result = reach(nodeId, txChannel, rxChannel, &channel);
	if (result == NO_ERROR)
		result = write_object(channel, index, subIndex, buffer, length);
	pthread_mutex_unlock(&lock);
	return result;
}
