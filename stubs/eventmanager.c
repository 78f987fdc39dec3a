/*
 * Stand-in for the graphics driver's event manager, a COM server this machine lacks. It is a real
 * COM object: IConnectionPointContainer with one connection point for _ITheEventManagerEvents,
 * built as libeventmanager.so and handed to managed code by Marshal.GetObjectForIUnknown. The
 * driver's own notices are replaced by em_send, which calls every advised sink.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint32_t ULONG;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_UNEXPECTED ((HRESULT)0x8000FFFF)
#define CONNECT_E_NOCONNECTION ((HRESULT)0x80040200)
#define CONNECT_E_CANNOTCONNECT ((HRESULT)0x80040202)

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IConnectionPointContainer = { 0xB196B284, 0xBAB4, 0x101A, { 0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07 } };
static const GUID IID_IConnectionPoint = { 0xB196B286, 0xBAB4, 0x101A, { 0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07 } };
static const GUID IID_Events = { 0x21C52ECD, 0x6FC8, 0x4FD0, { 0x93, 0x05, 0x7E, 0x09, 0xD9, 0xBA, 0x77, 0xF3 } };

/* Any COM object: a pointer to its vtable of function pointers, IUnknown's three first. */
typedef struct Unknown { void **vtbl; } Unknown;
#define CALL(obj, slot, type, ...) (((type)((Unknown *)(obj))->vtbl[slot])((obj), ##__VA_ARGS__))
typedef HRESULT (*QueryInterfaceFn)(void *, const GUID *, void **);
typedef ULONG (*RefFn)(void *);

typedef struct Manager Manager;

typedef struct Connection { uint32_t cookie; Unknown *sink; } Connection;

typedef struct Point
{
	void **vtbl;
	ULONG refs;
	Manager *owner; /* not counted; cleared when the manager goes */
	Connection *connections;
	int count;
	uint32_t lastCookie;
} Point;

struct Manager
{
	void **vtbl;
	ULONG refs;
	Point *point; /* counted */
};

static int same(const GUID *a, const GUID *b) { return memcmp(a, b, sizeof(GUID)) == 0; }

/* Connection point */

static ULONG PointAddRef(Point *self) { return ++self->refs; }
static ULONG ManagerAddRef(Manager *self);

static HRESULT PointQueryInterface(Point *self, const GUID *riid, void **out)
{
	if (!out)
		return E_POINTER;
	*out = NULL;
	if (!same(riid, &IID_IUnknown) && !same(riid, &IID_IConnectionPoint))
		return E_NOINTERFACE;
	PointAddRef(self);
	*out = self;
	return S_OK;
}

static ULONG PointRelease(Point *self)
{
	ULONG refs = --self->refs;
	if (refs == 0)
	{
		for (int i = 0; i < self->count; i++)
			CALL(self->connections[i].sink, 2, RefFn);
		free(self->connections);
		free(self);
	}
	return refs;
}

static HRESULT PointGetConnectionInterface(Point *self, GUID *iid)
{
	if (!iid)
		return E_POINTER;
	*iid = IID_Events;
	return S_OK;
}

static HRESULT PointGetConnectionPointContainer(Point *self, void **out)
{
	if (!out)
		return E_POINTER;
	*out = self->owner;
	if (!self->owner)
		return E_UNEXPECTED;
	ManagerAddRef(self->owner);
	return S_OK;
}

static HRESULT PointAdvise(Point *self, Unknown *sink, uint32_t *cookie)
{
	Unknown *events;
	if (!sink || !cookie)
		return E_POINTER;
	*cookie = 0;
	if (CALL(sink, 0, QueryInterfaceFn, &IID_Events, (void **)&events) != S_OK)
		return CONNECT_E_CANNOTCONNECT;
	Connection *grown = realloc(self->connections, (self->count + 1) * sizeof(Connection));
	if (!grown)
	{
		CALL(events, 2, RefFn);
		return E_UNEXPECTED;
	}
	self->connections = grown;
	*cookie = ++self->lastCookie;
	self->connections[self->count].cookie = *cookie;
	self->connections[self->count++].sink = events;
	return S_OK;
}

static HRESULT PointUnadvise(Point *self, uint32_t cookie)
{
	for (int i = 0; i < self->count; i++)
	{
		if (self->connections[i].cookie != cookie)
			continue;
		Unknown *sink = self->connections[i].sink;
		memmove(&self->connections[i], &self->connections[i + 1], (self->count - i - 1) * sizeof(Connection));
		self->count--;
		CALL(sink, 2, RefFn);
		return S_OK;
	}
	return CONNECT_E_NOCONNECTION;
}

static HRESULT NotImplemented(void *self, void **out)
{
	if (out)
		*out = NULL;
	return E_NOTIMPL;
}

static void *PointVtbl[] = {
	PointQueryInterface, PointAddRef, PointRelease,
	PointGetConnectionInterface, PointGetConnectionPointContainer, PointAdvise, PointUnadvise,
	NotImplemented /* EnumConnections */
};

/* Event manager: the connection point container */

static ULONG ManagerAddRef(Manager *self) { return ++self->refs; }

static HRESULT ManagerQueryInterface(Manager *self, const GUID *riid, void **out)
{
	if (!out)
		return E_POINTER;
	*out = NULL;
	if (!same(riid, &IID_IUnknown) && !same(riid, &IID_IConnectionPointContainer))
		return E_NOINTERFACE;
	ManagerAddRef(self);
	*out = self;
	return S_OK;
}

static ULONG ManagerRelease(Manager *self)
{
	ULONG refs = --self->refs;
	if (refs == 0)
	{
		self->point->owner = NULL;
		PointRelease(self->point);
		free(self);
	}
	return refs;
}

static HRESULT ManagerFindConnectionPoint(Manager *self, const GUID *riid, void **out)
{
	if (!riid || !out)
		return E_POINTER;
	*out = NULL;
	if (!same(riid, &IID_Events))
		return CONNECT_E_NOCONNECTION;
	PointAddRef(self->point);
	*out = self->point;
	return S_OK;
}

static void *ManagerVtbl[] = {
	ManagerQueryInterface, ManagerAddRef, ManagerRelease,
	NotImplemented /* EnumConnectionPoints */, ManagerFindConnectionPoint
};

/* Exported to the managed side */

/** A new event manager with one reference, which the caller owns; returns its IUnknown. */
void *em_create(void)
{
	Manager *manager = calloc(1, sizeof(Manager));
	Point *point = calloc(1, sizeof(Point));
	if (!manager || !point)
	{
		free(manager);
		free(point);
		return NULL;
	}
	manager->vtbl = ManagerVtbl;
	manager->refs = 1;
	manager->point = point;
	point->vtbl = PointVtbl;
	point->refs = 1;
	point->owner = manager;
	return manager;
}

typedef HRESULT (*NoticeFn)(void *);
typedef HRESULT (*DeviceNoticeFn)(void *, int32_t, int32_t);

/**
 * Sends the notice with this DispId (1 display, 2 device, 3 power, 4 composition) to every advised
 * sink, in the order they were advised. The sink's vtable holds IDispatch's seven slots, then the
 * events in DispId order. Returns how many sinks were called, or -1 for an unknown DispId.
 */
int em_send(Manager *manager, int dispId, int32_t theEvent, int32_t theStatus)
{
	Point *point = manager->point;
	if (dispId < 1 || dispId > 4)
		return -1;
	/* A handler may add or remove sinks, so the sinks are called from a copy that holds them. */
	int count = point->count;
	Unknown **sinks = malloc((count ? count : 1) * sizeof(Unknown *));
	if (!sinks)
		return -1;
	for (int i = 0; i < count; i++)
	{
		sinks[i] = point->connections[i].sink;
		CALL(sinks[i], 1, RefFn);
	}
	for (int i = 0; i < count; i++)
	{
		if (dispId == 2)
			CALL(sinks[i], 6 + dispId, DeviceNoticeFn, theEvent, theStatus);
		else
			CALL(sinks[i], 6 + dispId, NoticeFn);
		CALL(sinks[i], 2, RefFn);
	}
	free(sinks);
	return count;
}

/** How many sinks the connection point holds. */
int em_sink_count(Manager *manager) { return manager->point->count; }

/** The connection point's reference count: 1 when only the manager holds it. */
int em_point_refs(Manager *manager) { return (int)manager->point->refs; }
