/* Stand-in for gtw_service_tool.dll, the service-tool library of the boiler gateways (GTW-05 and
 * GTW-05V1 over Wi-Fi, GTW-06 over Ethernet), with a gateway and one boiler behind it. Galdetor's
 * GatewayBoilerController imports the twelve functions below (DllImport "gtw_service_tool.dll";
 * Mono loads this file built as libgtw_service_tool.so from the exe's folder). Nothing else of the
 * real library is stood in for, and no socket is opened: the gateway and its boiler live in this
 * process.
 *
 * Requests and answers are JSON strings, in the shapes GatewayDataFactory writes and parses:
 *   discoverConnectors {"":port}            -> {"data":["127.0.0.1"]}
 *   discover {"connectionDetails":{"gateway":"gtw05"|"gtw05v1"|"gtw06","ip":..,"userLevel":n},..}
 *     -> {"data":{"common":{"protocol.nr":3},"devices":{"0":{"boilercode":..,"parameter.nr":..,
 *         "serial.number":..,"name":..,"dF":..,"dU":..,"manufacturer.nr":11}}}}
 *     The Ethernet gateway answers at a loopback address only (127.x.x.x); the Wi-Fi gateways
 *     are the access point the computer is on, so they take no address.
 *   read {"dataIdentifier":id,"deviceAddress":"0","type":"request"}
 *     -> {"dataIdentifier":id,"deviceAddress":"0","type":"response","data":{"raw.data.length":n,
 *         "<name>.<offset>":[bytes],..}}; "error"/"failure" answer "blockings"/"lockings":
 *         {"<k>":{"blocking.nr":k,"blocking.data":{"raw.data.length":n,"<name>.<offset>":[..]}}}
 *         and "discover" the discover answer of that device.
 *   write {"data":{"<name>.<offset>":[bytes],..},"dataIdentifier":id,"deviceAddress":"0",..}
 *     -> the model as read, after the write (parameter and counter can be written)
 *   command {"deviceAddress":"0","commandIdentifier":"reset.blocking"|"reset.locking"|"reset.device"}
 *   Any failure answers {"errorMessage":text}.
 * The boiler's models are byte images (below), items of a model are named "<name>.<offset>"; reads
 * come from the images, writes change them. The library reports to the handlers the controller
 * registers: status {"connectionState":n,"connectionMessage":text} (0 not connected, 1 connecting,
 * 2 connected, 3 failed) and messages {"messageReportLevel":n,"messageReportText":text} (0 info,
 * 1 warning, 2 error). Only raw mode (enableRawMode) is served.
 *
 * Build: gcc -shared -fPIC -O2 -Wall -o libgtw_service_tool.so gtw_service_tool.c -lpthread
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*report_handler)(const char *json);

/* ---- the boiler behind the gateway ---- */

#define PROTOCOL_NR 3        /* ProtocolVersion.RENDALIX: code and type at bytes 2 and 3 */
#define MANUFACTURER_NR 11
#define DEVICE_ADDRESS 0     /* the boiler's controller, the master */
#define DEVICE_ADDRESS_TEXT "0"
#define DEVICE_NAME "GTW stand-in boiler"
#define MAX_ITEMS 12
#define MAX_IMAGE 32

struct item {
	const char *name;
	uint8_t offset;
	uint8_t length;
};

struct model {
	const char *identifier;  /* the gateway's data identifier */
	int writable;
	uint8_t length;          /* raw.data.length */
	struct item items[MAX_ITEMS];
	uint8_t image[MAX_IMAGE];
};

/* Values at power-up; several-byte values are little-endian. */
static struct model models[] = {
	{ "identification", 0, 16,
	  { { "swmajor", 0, 1 }, { "swminor", 1, 1 }, { "boilercode", 2, 1 }, { "paramtype", 3, 1 },
	    { "serialnumber", 4, 4 }, { "df", 8, 1 }, { "du", 9, 1 } },
	  { 2, 7, 66, 2, 0x15, 0xCD, 0x5B, 0x07, 3, 1 } }, /* software 2.7, code 66, type 2, serial 123456789 */
	{ "parameter", 1, 6,
	  { { "chflowmax", 0, 1 }, { "dhwsetpoint", 1, 1 }, { "pumppostrun", 2, 1 },
	    { "maxpower", 3, 1 }, { "anticycle", 4, 2 } },
	  { 80, 60, 3, 100, 0x2C, 0x01 } },            /* 80 degC, 60 degC, 3 min, 100 %, 300 s */
	{ "sample", 0, 8,
	  { { "flowtemp", 0, 1 }, { "returntemp", 1, 1 }, { "dhwtemp", 2, 1 }, { "outsidetemp", 3, 1 },
	    { "power", 4, 1 }, { "state", 5, 1 }, { "pressure", 6, 1 } },
	  { 58, 44, 51, (uint8_t)-4, 37, 3, 15 } },    /* degC, degC, degC, degC (signed), %, state, 0.1 bar */
	{ "counter", 1, 8,
	  { { "burnerhours", 0, 4 }, { "burnerstarts", 4, 4 } },
	  { 0x2C, 0x0F, 0x00, 0x00, 0x91, 0x91, 0x00, 0x00 } }, /* 3884 h, 37265 */
};

#define MODEL_COUNT (sizeof(models) / sizeof(models[0]))

/* the error logs: blockings (errors) and lockings (failures), numbered from 1 */
#define LOG_SIZE 8
#define ENTRY_LENGTH 6
static const struct item entry_items[] = {
	{ "code", 0, 1 }, { "state", 1, 1 }, { "flowtemp", 2, 1 }, { "returntemp", 3, 1 }, { "hours", 4, 2 },
};
struct log {
	const char *identifier, *container, *nr_key, *data_key;
	int count;
	uint8_t entries[LOG_SIZE][ENTRY_LENGTH];
};
static struct log logs[] = {
	{ "error", "blockings", "blocking.nr", "blocking.data", 2,
	  { { 27, 4, 71, 56, 0x30, 0x0C }, { 29, 1, 45, 40, 0x1D, 0x0D } } },  /* at 3120 h, 3357 h */
	{ "failure", "lockings", "locking.nr", "locking.data", 1,
	  { { 3, 2, 88, 61, 0xF6, 0x0B } } },                                  /* at 3062 h */
};

#define LOG_COUNT (sizeof(logs) / sizeof(logs[0]))

/* ---- the library's state ---- */

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static report_handler message_handler, status_handler;
static int raw_mode, connected, user_level;
static char gateway[16], address[64];

/* ---- JSON in ---- */

enum json_type { J_NULL, J_BOOL, J_NUMBER, J_STRING, J_ARRAY, J_OBJECT };

struct json {
	enum json_type type;
	double number;
	char *string;        /* J_STRING */
	char *key;           /* as a member of an object */
	struct json *child;  /* first element or member */
	struct json *next;
};

static void json_free(struct json *j)
{
	while (j) {
		struct json *next = j->next;
		json_free(j->child);
		free(j->string);
		free(j->key);
		free(j);
		j = next;
	}
}

static void skip_space(const char **p)
{
	while (**p == ' ' || **p == '\t' || **p == '\r' || **p == '\n')
		(*p)++;
}

static char *parse_string(const char **p)
{
	size_t size = 16, n = 0;
	char *s = malloc(size);
	if (!s || **p != '"') {
		free(s);
		return NULL;
	}
	(*p)++;
	while (**p && **p != '"') {
		unsigned c = (unsigned char)*(*p)++;
		if (c == '\\') {
			c = (unsigned char)*(*p)++;
			switch (c) {
			case 'b': c = '\b'; break;
			case 'f': c = '\f'; break;
			case 'n': c = '\n'; break;
			case 'r': c = '\r'; break;
			case 't': c = '\t'; break;
			case 'u':
				if (sscanf(*p, "%4x", &c) != 1) {
					free(s);
					return NULL;
				}
				*p += 4;
				break;
			case '\0':
				free(s);
				return NULL;
			}
		}
		if (n + 4 >= size) {
			char *bigger = realloc(s, size *= 2);
			if (!bigger) {
				free(s);
				return NULL;
			}
			s = bigger;
		}
		if (c < 0x80) {
			s[n++] = (char)c;
		} else if (c < 0x800) {
			s[n++] = (char)(0xC0 | (c >> 6));
			s[n++] = (char)(0x80 | (c & 0x3F));
		} else {
			s[n++] = (char)(0xE0 | (c >> 12));
			s[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
			s[n++] = (char)(0x80 | (c & 0x3F));
		}
	}
	if (**p != '"') {
		free(s);
		return NULL;
	}
	(*p)++;
	s[n] = '\0';
	return s;
}

static struct json *parse_value(const char **p)
{
	struct json *j = calloc(1, sizeof *j), **tail;
	if (!j)
		return NULL;
	skip_space(p);
	if (**p == '{' || **p == '[') {
		char close = **p == '{' ? '}' : ']';
		j->type = close == '}' ? J_OBJECT : J_ARRAY;
		(*p)++;
		tail = &j->child;
		skip_space(p);
		if (**p == close) {
			(*p)++;
			return j;
		}
		for (;;) {
			char *key = NULL;
			struct json *member;
			skip_space(p);
			if (j->type == J_OBJECT) {
				if (!(key = parse_string(p)))
					goto fail;
				skip_space(p);
				if (*(*p)++ != ':') {
					free(key);
					goto fail;
				}
			}
			if (!(member = parse_value(p))) {
				free(key);
				goto fail;
			}
			member->key = key;
			*tail = member;
			tail = &member->next;
			skip_space(p);
			if (**p == ',') {
				(*p)++;
			} else if (**p == close) {
				(*p)++;
				return j;
			} else {
				goto fail;
			}
		}
	}
	if (**p == '"') {
		j->type = J_STRING;
		if (!(j->string = parse_string(p)))
			goto fail;
		return j;
	}
	if (!strncmp(*p, "true", 4) || !strncmp(*p, "null", 4)) {
		j->type = **p == 't' ? J_BOOL : J_NULL;
		j->number = **p == 't';
		*p += 4;
		return j;
	}
	if (!strncmp(*p, "false", 5)) {
		j->type = J_BOOL;
		*p += 5;
		return j;
	}
	{
		char *end;
		j->type = J_NUMBER;
		j->number = strtod(*p, &end);
		if (end == *p)
			goto fail;
		*p = end;
		return j;
	}
fail:
	json_free(j);
	return NULL;
}

static struct json *json_parse(const char *text)
{
	const char *p = text;
	struct json *j;
	if (!text)
		return NULL;
	j = parse_value(&p);
	skip_space(&p);
	if (j && *p) {
		json_free(j);
		return NULL;
	}
	return j;
}

static struct json *member(const struct json *object, const char *key)
{
	if (!object || object->type != J_OBJECT)
		return NULL;
	for (struct json *m = object->child; m; m = m->next) {
		if (!strcmp(m->key, key))
			return m;
	}
	return NULL;
}

static const char *string_member(const struct json *object, const char *key)
{
	struct json *m = member(object, key);
	return m && m->type == J_STRING ? m->string : NULL;
}

/* ---- JSON out: one buffer per thread, valid until the thread's next call ---- */

static __thread char *out;
static __thread size_t out_size, out_length;

static void put(const char *format, ...)
{
	va_list args;
	int n;
	for (;;) {
		va_start(args, format);
		n = vsnprintf(out ? out + out_length : NULL, out ? out_size - out_length : 0, format, args);
		va_end(args);
		if (n < 0)
			return;
		if (out && out_length + (size_t)n < out_size) {
			out_length += (size_t)n;
			return;
		}
		size_t size = (out_size ? out_size : 256) * 2 + (size_t)n;
		char *bigger = realloc(out, size);
		if (!bigger)
			return;
		out = bigger;
		out_size = size;
	}
}

static void put_string(const char *s)
{
	put("\"");
	for (; *s; s++) {
		unsigned char c = (unsigned char)*s;
		if (c == '"' || c == '\\')
			put("\\%c", c);
		else if (c < 0x20)
			put("\\u%04x", c);
		else
			put("%c", c);
	}
	put("\"");
}

static const char *begin(void)
{
	out_length = 0;
	put("");
	return out;
}

static const char *error_answer(const char *format, ...)
{
	char text[256];
	va_list args;
	va_start(args, format);
	vsnprintf(text, sizeof text, format, args);
	va_end(args);
	begin();
	put("{\"errorMessage\":");
	put_string(text);
	put("}");
	return out;
}

/* ---- reports to the program ---- */

static void report(report_handler handler, const char *level_key, int level, const char *text_key, const char *format, ...)
{
	char text[256], json[400], *p = json;
	va_list args;
	if (!handler)
		return;
	va_start(args, format);
	vsnprintf(text, sizeof text, format, args);
	va_end(args);
	p += snprintf(p, sizeof json, "{\"%s\":%d,\"%s\":\"", level_key, level, text_key);
	for (const char *t = text; *t && p < json + sizeof json - 4; t++) {
		if (*t == '"' || *t == '\\')
			*p++ = '\\';
		*p++ = *t;
	}
	strcpy(p, "\"}");
	handler(json);
}

#define STATUS(state, ...) report(status_handler, "connectionState", state, "connectionMessage", __VA_ARGS__)
#define MESSAGE(level, ...) report(message_handler, "messageReportLevel", level, "messageReportText", __VA_ARGS__)

/* ---- the boiler's data as JSON ---- */

static struct model *find_model(const char *identifier)
{
	for (size_t i = 0; i < MODEL_COUNT; i++) {
		if (!strcmp(models[i].identifier, identifier))
			return &models[i];
	}
	return NULL;
}

static struct log *find_log(const char *identifier)
{
	for (size_t i = 0; i < LOG_COUNT; i++) {
		if (!strcmp(logs[i].identifier, identifier))
			return &logs[i];
	}
	return NULL;
}

static void put_items(const struct item *items, size_t count, uint8_t length, const uint8_t *image)
{
	put("{\"raw.data.length\":%d", length);
	for (size_t i = 0; i < count && items[i].name; i++) {
		put(",\"%s.%d\":[", items[i].name, items[i].offset);
		for (int b = 0; b < items[i].length; b++)
			put(b ? ",%d" : "%d", image[items[i].offset + b]);
		put("]");
	}
	put("}");
}

static void put_devices(void)
{
	struct model *id = find_model("identification");
	uint32_t serial = (uint32_t)id->image[4] | (uint32_t)id->image[5] << 8 | (uint32_t)id->image[6] << 16
		| (uint32_t)id->image[7] << 24;
	put("{\"common\":{\"protocol.nr\":%d},\"devices\":{\"%d\":{\"boilercode\":%d,\"parameter.nr\":%d,"
	    "\"serial.number\":%u,\"name\":\"%s\",\"dF\":%d,\"dU\":%d,\"manufacturer.nr\":%d}}}",
	    PROTOCOL_NR, DEVICE_ADDRESS, id->image[2], id->image[3], serial, DEVICE_NAME, id->image[8],
	    id->image[9], MANUFACTURER_NR);
}

/* The answer to a read of a data identifier (the caller holds the lock). */
static const char *model_answer(const char *identifier)
{
	struct model *model = find_model(identifier);
	struct log *log = find_log(identifier);

	if (!model && !log && strcmp(identifier, "discover"))
		return error_answer("unknown data identifier '%s'", identifier);
	begin();
	put("{\"dataIdentifier\":");
	put_string(identifier);
	put(",\"deviceAddress\":\"%d\",\"type\":\"response\",\"data\":", DEVICE_ADDRESS);
	if (model) {
		put_items(model->items, MAX_ITEMS, model->length, model->image);
	} else if (log) {
		put("{\"%s\":{", log->container);
		for (int k = 0; k < log->count; k++) {
			put("%s\"%d\":{\"%s\":%d,\"%s\":", k ? "," : "", k + 1, log->nr_key, k + 1, log->data_key);
			put_items(entry_items, sizeof entry_items / sizeof entry_items[0], ENTRY_LENGTH, log->entries[k]);
			put("}");
		}
		put("}}");
	} else {
		put_devices();
	}
	put("}");
	return out;
}

/* Checks what every request to the boiler needs; an error answer, or NULL when it may go on. */
static const char *check_request(const struct json *request)
{
	const char *device;
	if (!request || request->type != J_OBJECT)
		return error_answer("invalid request");
	if (!raw_mode)
		return error_answer("the stand-in serves raw mode only");
	if (!connected)
		return error_answer("not connected to a gateway");
	device = string_member(request, "deviceAddress");
	if (!device || strcmp(device, DEVICE_ADDRESS_TEXT))
		return error_answer("no device at address %s", device ? device : "(none)");
	return NULL;
}

/* ---- the library's functions ---- */

void enableRawMode(void)
{
	pthread_mutex_lock(&lock);
	raw_mode = 1;
	pthread_mutex_unlock(&lock);
}

void setMessageReportHandler(report_handler handler)
{
	pthread_mutex_lock(&lock);
	message_handler = handler;
	pthread_mutex_unlock(&lock);
}

void setStatusReportHandler(report_handler handler)
{
	pthread_mutex_lock(&lock);
	status_handler = handler;
	pthread_mutex_unlock(&lock);
}

void clearMessageReportHandler(void)
{
	pthread_mutex_lock(&lock);
	message_handler = NULL;
	pthread_mutex_unlock(&lock);
}

void clearStatusReportHandler(void)
{
	pthread_mutex_lock(&lock);
	status_handler = NULL;
	pthread_mutex_unlock(&lock);
}

/* Nothing runs in the background here, so there is nothing to abort. */
void abortTask(void)
{
}

void dispose(void)
{
	pthread_mutex_lock(&lock);
	if (connected)
		STATUS(0, "Disconnected from %s", gateway);
	connected = 0;
	message_handler = status_handler = NULL;
	pthread_mutex_unlock(&lock);
}

const char *discoverConnectors(const char *request)
{
	struct json *j = json_parse(request);
	const char *answer;
	pthread_mutex_lock(&lock);
	if (!j || j->type != J_OBJECT) {
		answer = error_answer("invalid request");
	} else {
		begin();
		put("{\"data\":[\"127.0.0.1\"]}");
		answer = out;
	}
	pthread_mutex_unlock(&lock);
	json_free(j);
	return answer;
}

const char *discover(const char *request)
{
	struct json *j = json_parse(request), *details = member(j, "connectionDetails"), *level;
	const char *type = string_member(details, "gateway"), *ip = string_member(details, "ip"), *answer;

	pthread_mutex_lock(&lock);
	connected = 0;
	if (!details || !type || (strcmp(type, "gtw05") && strcmp(type, "gtw05v1") && strcmp(type, "gtw06"))) {
		answer = error_answer("invalid discover request");
	} else {
		int ethernet = !strcmp(type, "gtw06");
		snprintf(gateway, sizeof gateway, "%s", type);
		snprintf(address, sizeof address, "%s", ethernet ? (ip ? ip : "") : "its access point");
		STATUS(1, "Connecting to %s at %s", gateway, address);
		if (ethernet && strncmp(address, "127.", 4)) {
			STATUS(3, "No answer from %s at %s", gateway, address);
			MESSAGE(2, "No gateway found at %s", address);
			answer = error_answer("no gateway at %s", address);
		} else if (!raw_mode) {
			answer = error_answer("the stand-in serves raw mode only");
		} else {
			level = member(details, "userLevel");
			user_level = level && level->type == J_NUMBER ? (int)level->number : 1;
			connected = 1;
			STATUS(2, "Connected to %s at %s", gateway, address);
			MESSAGE(0, "Found 1 device on the boiler bus: %s at address %d (user level %d)", DEVICE_NAME,
			        DEVICE_ADDRESS, user_level);
			begin();
			put("{\"data\":");
			put_devices();
			put("}");
			answer = out;
		}
	}
	pthread_mutex_unlock(&lock);
	json_free(j);
	return answer;
}

const char *read(const char *request)
{
	struct json *j = json_parse(request);
	const char *answer, *identifier;
	pthread_mutex_lock(&lock);
	if (!(answer = check_request(j))) {
		identifier = string_member(j, "dataIdentifier");
		answer = identifier ? model_answer(identifier) : error_answer("no data identifier");
	}
	pthread_mutex_unlock(&lock);
	json_free(j);
	return answer;
}

const char *write(const char *request)
{
	struct json *j = json_parse(request), *data = member(j, "data");
	const char *answer, *identifier;
	struct model *model;

	pthread_mutex_lock(&lock);
	if ((answer = check_request(j)))
		goto done;
	identifier = string_member(j, "dataIdentifier");
	model = identifier ? find_model(identifier) : NULL;
	if (!model || !model->writable || !data || data->type != J_OBJECT) {
		answer = error_answer("'%s' cannot be written", identifier ? identifier : "(none)");
		goto done;
	}
	/* every item is checked before any is written */
	for (int pass = 0; pass < 2; pass++) {
		for (struct json *value = data->child; value; value = value->next) {
			const struct item *item = NULL;
			for (int i = 0; i < MAX_ITEMS && model->items[i].name; i++) {
				char key[64];
				snprintf(key, sizeof key, "%s.%d", model->items[i].name, model->items[i].offset);
				if (!strcmp(key, value->key))
					item = &model->items[i];
			}
			int n = 0;
			for (struct json *b = value->type == J_ARRAY ? value->child : NULL; b; b = b->next, n++) {
				if (b->type != J_NUMBER || b->number < 0 || b->number > 255)
					n = -1000;
				else if (pass && item)
					model->image[item->offset + n] = (uint8_t)b->number;
			}
			if (!item || n != item->length) {
				answer = error_answer("invalid item '%s' of '%s'", value->key, identifier);
				goto done;
			}
		}
	}
	answer = model_answer(identifier);
done:
	pthread_mutex_unlock(&lock);
	json_free(j);
	return answer;
}

const char *command(const char *request)
{
	struct json *j = json_parse(request);
	const char *answer, *name;
	pthread_mutex_lock(&lock);
	if ((answer = check_request(j)))
		goto done;
	name = string_member(j, "commandIdentifier");
	if (name && (!strcmp(name, "reset.blocking") || !strcmp(name, "reset.locking"))) {
		struct log *log = find_log(!strcmp(name, "reset.blocking") ? "error" : "failure");
		log->count = 0;
		memset(log->entries, 0, sizeof log->entries);
		MESSAGE(0, "The %s of device %d were reset", log->container, DEVICE_ADDRESS);
	} else if (name && !strcmp(name, "reset.device")) {
		MESSAGE(0, "Device %d was reset", DEVICE_ADDRESS);
	} else {
		answer = error_answer("unknown command '%s'", name ? name : "(none)");
		goto done;
	}
	begin();
	put("{\"deviceAddress\":\"%d\",\"commandIdentifier\":", DEVICE_ADDRESS);
	put_string(name);
	put(",\"type\":\"response\"}");
	answer = out;
done:
	pthread_mutex_unlock(&lock);
	json_free(j);
	return answer;
}
